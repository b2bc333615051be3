/*
 * Sets an audio switch to a value, both taken from metadata, through AudioHelper.SetSwitch.
 */
using GoliathScriptMachine;
using SydaVio.DialogueSystem;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class WwiseSwitchSetup : ScriptNode
	{
		public override void Do()
		{
			string switchName = GetValueMeta("switch") as string;
			string value = GetValueMeta("value") as string;
			AudioHelper.SetSwitch(switchName, value);
		}
	}
}
