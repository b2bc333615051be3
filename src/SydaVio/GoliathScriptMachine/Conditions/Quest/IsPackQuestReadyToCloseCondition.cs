/*
 * Passes when the sequence quest named by quest_id in the global context has no RUNNING objective
 * other than the one whose id equals return_quest_id. An empty quest_id gives false. Not inverts
 * the result.
 */
using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services.Craft;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.Quest
{
    public class IsPackQuestReadyToCloseCondition : ScriptNode
    {
        public override bool Check()
        {
            bool result = false;
            string quest_id = this.parent_machine.globalContext["quest_id"];
            string return_quest_id = this.parent_machine.globalContext["return_quest_id"];
            if (!string.IsNullOrEmpty(quest_id))
            {
                SequenceQuest quest = GameController.Service<QuestSystem.QuestSystem>().GetQuestById(quest_id) as SequenceQuest;
                IQuestInterface[] objectives = quest.GetObjectives();
                // The result starts true, so a quest with no objectives, or with only finished
                // ones, counts as ready. The first other running objective clears it.
                result = true;
                foreach ( IQuestInterface objective in objectives )
                {
                    if (objective.GetStatus() == eQuestStatus.RUNNING && objective.GetId() != return_quest_id)
                    {
                        result = false;
                        break;
                    }
                }           
            }



            if (this.GetValue("Not", "") == "true") { return !result; } else { return result; }
        }
    }
}
