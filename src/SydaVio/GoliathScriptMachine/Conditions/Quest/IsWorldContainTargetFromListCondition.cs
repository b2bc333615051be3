using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;

namespace SydaVio.GoliathScriptMachine.Conditions.Quest
{
    /// <summary>
    /// Passes when TargetListService returns a non-null random item from the configured target list
    /// that exists in the world. Not inverts the result.
    /// </summary>
    public class IsWorldContainTargetFromListCondition : QuestPackNode
    {
        public override bool Check()
        {
            string target = this.GetValueMeta("targetList") as string;
            bool executeResult=false;

            executeResult = GameController.Service<Services.TargetListService>().GetRandomItemExistingInWorld(target) != null;    

            if (this.GetValue("Not", "") == "true") { return !executeResult; } else { return executeResult; }
        }
    }
}
