/*
 * Script node that writes the "data" meta value into the global context under the "id" key,
 * replacing any earlier value.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Helpers;

namespace SydaVio.GoliathScriptMachine.Actions.Bank
{
    class SetBankDataAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
			string variable = GetValueMeta("id") as string;
            string data = GetValueMeta("data") as string;
            
            parent_machine.globalContext[variable] = data;
        }
    }
}
