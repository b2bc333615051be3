/*
 * Finds the current quest named by "main_quests" and checks that each sub-quest named under
 * "sub_quests" is complete; when that main quest isn't current, false is returned before Not is
 * read.
 */
using GoliathScriptMachine;
using System.Linq;
using SydaVio.Core;
using SydaVio.Services.Quest;
using SydaVio.Services;


namespace SydaVio.GoliathScriptMachine.Conditions
{
	internal class DoneSubQuestConditionNode : ScriptNode
	{
		public override bool Check()
		{
			var mainQuestName = GetValueMeta("main_quests") as string;
			var quest = GameController.Service<QuestManager>().GetCurrentQuests().Find(x => x.GetName() == mainQuestName);
			if (quest == null) return false;

			var subQuestNames = GetArrayValueMeta("sub_quests");

			var allSubQuestDone = subQuestNames.Select(subQuestName =>
					quest.GetQuests().Find(subQuest => subQuest.GetName() == subQuestName as string).IsComplete()
				).ToList();
			
			bool isNot = GetValue("Not", "") == "true";

			// All over an empty sub_quests list is true, so an empty list counts as all done.
			return allSubQuestDone.All(x => x) == !isNot;
		}
	}
}
