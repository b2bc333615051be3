/*
 * Script node that adds an integer to a counter kept as text in the global context under the "id"
 * key.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Helpers;

namespace SydaVio.GoliathScriptMachine.Actions.Bank
{
    class IncreaseBankDataAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
			string variable = GetValueMeta("id") as string;
			string increase = GetValueMeta("increase") as string;
			
			// Both values fall back to 0 when missing or non-numeric. For example, stored "5" plus
			// "3" gives "8", and an unset id plus "3" gives "3".
			int numIncrease = 0;
			int.TryParse(increase, out numIncrease);
			
            string current = "0";
			
			if(parent_machine.globalContext.ContainsKey(variable))
			{
				current = parent_machine.globalContext[variable];
			}
			
			int numCurrent = 0;
			int.TryParse(current, out numCurrent);
            
            parent_machine.globalContext[variable] = (numCurrent + numIncrease).ToString();
        }
    }
}
