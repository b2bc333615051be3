using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;

namespace SydaVio.GoliathScriptMachine.Conditions.Quest
{
    /// <summary>
    /// Passes when the quest found by the configured tag has status RUNNING. A completed or
    /// otherwise non-running quest, or no quest at all, gives false before Not inverts it.
    /// </summary>
    public class IsQuestWithTagRunning : QuestPackNode
    {
        public override bool Check()
        {
            string tag = this.GetValueMeta("tag") as string;
            bool executeResult=false;            
            IQuestInterface quest = GameController.Service<QuestSystem.QuestSystem>().GetQuestByTag(tag);
            if (quest != null)
            { 
                executeResult = (quest.GetStatus() == eQuestStatus.RUNNING);
            }


            if (this.GetValue("Not", "") == "true") { return !executeResult; } else { return executeResult; }
        }
    }
}
