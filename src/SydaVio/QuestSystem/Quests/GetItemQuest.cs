/*
 * Completes once the inventory holds the requested count of an item, listening for ITEM_ADDED
 * events for that item. The remaining count is recomputed from the inventory instead of being
 * decremented per event: on start, and again after each matching event, clamped at zero. Example:
 * a target of 5 with 3 held leaves 2.
 */
namespace SydaVio.QuestSystem.Quests
{
    using SydaVio.Core;
    using SydaVio.Extensions.Components.Inventory;

    public class GetItemQuest : CustomTrackingEventQuest
    {
        public GetItemQuest(QuestSystem system, string itemName, int itemCount) : base(system, "ITEM_ADDED", itemName, itemCount)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SydaVio.QuestSystem.Quests.GetItemQuest"/> class.
        /// </summary>
        /// <param name="system">System.</param>
        public GetItemQuest(QuestSystem system) : base(system)
        {
        }

        public override void OnQuestStart()
        {
            base.OnQuestStart();
            var ItemCount = GameController.Service<InventoryService>().GetItemCount(this.eventParams[0]);
            this.eventCount -= ItemCount;
            if (this.eventCount < 0)
                this.eventCount = 0;
        }

        public override bool ProcessEvent(QuestSystemEvent qEvent)
        {
            var ret = base.ProcessEvent(qEvent);
            // FORCE_COMPLETE_QUEST is excluded so that the inventory recount does not undo the
            // count of zero it set.
            if(ret && qEvent.eventName != "FORCE_COMPLETE_QUEST")
            {
                this.eventCount = eventCountMax - GameController.Service<InventoryService>().GetItemCount(this.eventParams[0]);
                if (this.eventCount < 0)
                {
                    this.eventCount = 0;
                }
            }
            return ret;
        }

        public override void Update()
        {
            base.Update();
            if (IsComplete())
            {
                this.status = eQuestStatus.COMPLETED;
                this.questSystem.OnStatusChanged(this);
            }
        }
    }
}
