/*
 * Base aim source for shooting; by default its position is the zero vector.
 */
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    abstract class ShootTarget
    {
        public virtual Vector3 GetPosition()
        {
            return new Vector3();
        }
    }
}
