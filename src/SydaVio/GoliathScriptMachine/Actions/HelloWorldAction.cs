/*
 * Script action that only writes a fixed greeting to the Unity log.
 */
using GoliathScriptMachine;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class HelloWorldAction : ScriptNode
	{
		public override void Do()
		{
			Debug.Log("Hello world!");
		}
	}
}
