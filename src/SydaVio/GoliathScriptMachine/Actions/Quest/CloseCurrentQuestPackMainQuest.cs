/*
 * Completes the quest whose id is stored under "main_quest_id", the key that the quest-creating
 * actions here write to the global context.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Quest
{	
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.QuestSystem;

	class CloseCurrentQuestPackMainQuest : QuestPackNode
	{
		public override void Do()
		{
			string mainQuestId = this.GetStringFromContextRecursively("main_quest_id");
			QuestSystem questSystem = GameController.Service<QuestSystem>();
			questSystem.CompleteQuest(mainQuestId);
		}
	}
}
