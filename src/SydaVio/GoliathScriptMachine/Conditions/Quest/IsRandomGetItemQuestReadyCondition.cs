using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;

namespace SydaVio.GoliathScriptMachine.Conditions.Quest
{
    /// <summary>
    /// Reads targetType and targetCount through GetStringFromContextRecursively, and passes when
    /// the inventory holds at least that many items of that type. Missing values give false, and
    /// Not inverts the result.
    /// </summary>
    public class IsRandomGetItemQuestReadyCondition : QuestPackNode
    {
        public override bool Check()
        {
            bool result = false;
            string targetType = GetStringFromContextRecursively("targetType");
            string targetCount = GetStringFromContextRecursively("targetCount");

            if (!string.IsNullOrEmpty(targetType) && !string.IsNullOrEmpty(targetCount))
            {
                // int.Parse throws if targetCount is present but is not a number. For example, a
                // targetCount of 5 passes when 5 or more are held.
                int items = int.Parse(targetCount);
                if (GameController.Service<Extensions.Components.Inventory.InventoryService>().GetItemCount(targetType) >= items)
                    result = true;             
            }



            if (this.GetValue("Not", "") == "true") { return !result; } else { return result; }
        }
    }
}
