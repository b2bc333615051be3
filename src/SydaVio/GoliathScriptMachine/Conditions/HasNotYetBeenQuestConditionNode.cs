/*
 * Passes when the "quest" name appears in neither the done nor the current quests of the quest
 * manager; "Not" set to "true" turns it into a check that the quest was started or finished.
 */
using GoliathScriptMachine;
using System.Linq;
using SydaVio.Core;
using SydaVio.Components.Character;
using SydaVio.Entities;
using SydaVio.Services.Quest;
using SydaVio.Services;


namespace SydaVio.GoliathScriptMachine.Conditions
{
    internal class HasNotYetBeenQuestConditionNode : ScriptNode
	{
		public override bool Check()
		{
			bool not = GetValue("Not", "") == "true";
            string questName = GetValueMeta("quest") as string;

            bool hasNotYet = GameController.Service<QuestManager>().GetDoneQuests().All(item => item.GetName() != questName) &&
                GameController.Service<QuestManager>().GetCurrentQuests().All(item => item.GetName() != questName);
            return hasNotYet == !not;
		}
	}
}
