/*
 * Script node that copies the RageCollector service's current value, as text, into the global
 * context under the "id" key.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Components.Character;

namespace SydaVio.GoliathScriptMachine.Actions.Bank
{
    class SetRageToBankAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
			string variable = GetValueMeta("id") as string;
            
            parent_machine.globalContext[variable] = GameController.Service<RageCollector>().GetValue().ToString();
        }
    }
}
