/*
 * Reads the node's "id" meta value into a local string; Do changes no other state.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Statistics 
{
	using global::GoliathScriptMachine;
	using SydaVio.Main.Services;
	using SydaVio.Core;
	using SydaVio.DialogueSystem;

	class AddStatisticsRecordAction : ScriptNode 
	{
		public override void Do() {
			string dialogueWord = this.GetValueMeta("id") as string;
		}
	}
}
