/*
 * Sets the global-context "currentState" to the node's "state" value, which defaults to an empty
 * string.
 */
namespace SydaVio.GoliathScriptMachine.Actions.StateMachine 
{
	using global::GoliathScriptMachine;
	using SydaVio.Core;

	class ChangeStateAction : ScriptNode 
	{
		public override void Do() {
			this.parent_machine.globalContext["currentState"] = this.GetValue("state", "");
		}
	}
}
