/*
 * Builds and registers a two-step sequence quest for a pack. The first step is an event quest that
 * counts eventCount events of eventType; the second is a ClosePackQuest for the same pack. The
 * sequence holds the header, the description and the "exp" value. Each step holds its own
 * objective text, and the pack owner's name is passed as the "owner" string variable. Afterwards,
 * the ids of the sequence and of both steps are written to the global context so that later
 * actions can find them.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Quest 
{
	using SydaVio.QuestSystem.Quests;
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.QuestSystem;

	class CreateEventQuestWithReturn : QuestPackNode
	{
		public override void Do()
		{
			string packId = this.GetStringFromContextRecursively("pack_id");
			string headerStr = this.GetValueMeta("q_header") as string;
			string descrStr = this.GetValueMeta("q_description") as string;
			string mainObjective = this.GetValueMeta("q_objective") as string;
			string returnObjective = this.GetValueMeta("r_objective") as string;
			string eventType = this.GetValueMeta("eventType") as string;
			string eventCount = this.GetValueMeta("eventCount") as string;
			string eventParams = this.GetValueMeta("eventParams") as string;
			string eventTracking = this.GetValueMeta("eventTracking") as string;

			// The count falls back to 1. An unparsable count makes TryParse write 0, and zero or
			// negative values are also raised to 1. For example, "0" and "-3" both become 1, while
			// "5" stays 5.
			int eventTotal = 1;
			int.TryParse(eventCount, out eventTotal);
			if (eventTotal < 1) {
				eventTotal = 1;
			}

			QuestPack pack = GameController.Service<QuestStoryManager>().GetPack(packId);
			QuestSystem questSystem = GameController.Service<QuestSystem>();

			EventQuest mainEventQuest = new EventQuest(questSystem, eventType, eventParams, eventTotal);
			// Tracking stays on only for the exact string "true"; null, "True" or any other text
			// switch it off.
			if (eventTracking != "true") {
				mainEventQuest.ToggleTracking(false);
			}

			EventQuest returnEventQuest = new ClosePackQuest(questSystem, packId);

			SequenceQuest rootSequenceQuest = new SequenceQuest(questSystem, mainEventQuest, returnEventQuest);
			rootSequenceQuest.SetExp(int.Parse(this.GetStringValueForPack("exp", "0")));
			rootSequenceQuest.SetAdditionalStringVariables(new System.Collections.Hashtable() { { "owner", pack.ownerName } }, false);
			rootSequenceQuest.SetDescription(headerStr, descrStr, headerStr);
			mainEventQuest.SetDescription("NO_HEADER", "NO_DESCRIPTION", mainObjective);
			returnEventQuest.SetDescription("NO_HEADER", "NO_DESCRIPTION", returnObjective);
			returnEventQuest.SetAdditionalStringVariables(new System.Collections.Hashtable() { { "owner", pack.ownerName } }, false);

			questSystem.RegisterQuest(rootSequenceQuest);

			parent_machine.globalContext["quest_id"] = rootSequenceQuest.GetId();
			parent_machine.globalContext["main_quest_id"] = mainEventQuest.GetId();
			parent_machine.globalContext["return_quest_id"] = returnEventQuest.GetId();
		}
	}
}
