/*
 * Script node that logs the global context's "currentState" value for debugging, or "NOTHING" when
 * the key is missing.
 */
using UnityEngine;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    public class PrintCurrentAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            Debug.Log("currentState: " + (this.parent_machine.globalContext.ContainsKey("currentState") ? this.parent_machine.globalContext["currentState"] : "NOTHING"));
        }
    }
}
