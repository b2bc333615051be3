/*
 * Yields a result of 1 when the "result" value is exactly "true", and 0 otherwise.
 */
using GoliathScriptMachine;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class ResultAction : ScriptNode
	{
		public override int Result()
		{
			return GetValue("result", "") == "true" ? 1 : 0;
		}
	}
}
