/*
 * Declares OnSelection and OnDeselection hooks for implementing types.
 */
using UnityEngine;

namespace SydaVio.Components.Character.Custom
{
	public interface ICustomMech
	{
        void OnSelection();
        void OnDeselection();
	}	
}
