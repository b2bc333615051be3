/*
 * Looks up the quest named by quest_id in the machine's global context, searches it for a quest
 * with the configured tag, and passes when that quest's status is COMPLETED. An empty id or tag,
 * or no tagged quest, gives false before Not inverts it.
 */
using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services.Craft;

namespace SydaVio.GoliathScriptMachine.Conditions.Quest
{       
    public class IsPackQuestCompletedWithTag : QuestPackNode
    {

        public override bool Check()
        {
            bool result = false;
            string quest_id = this.parent_machine.globalContext["quest_id"];
            string tag = this.GetValueMeta("tag") as string;
            if (!string.IsNullOrEmpty(quest_id) && !string.IsNullOrEmpty(tag))
            {
                IQuestInterface quest = GameController.Service<QuestSystem.QuestSystem>().GetQuestById(quest_id);
                IQuestInterface findQuest = quest.FindQuestWithTag(tag);
                if (findQuest != null && findQuest.GetStatus() == eQuestStatus.COMPLETED)
                {
                    result = true;
                }
            }



            if (this.GetValue("Not", "") == "true") { return !result; } else { return result; }
        }
    }
}
