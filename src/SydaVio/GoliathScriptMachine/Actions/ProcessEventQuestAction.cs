/*
 * Passes the "event" metadata string, with a null second argument, to the quest system's
 * ProcessEvent.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class ProcessEventQuestAction : ScriptNode
	{
		public override void Do()
		{
			GameController.Service<QuestSystem.QuestSystem>().ProcessEvent(GetValueMeta("event") as string, null);
		}
	}
}
