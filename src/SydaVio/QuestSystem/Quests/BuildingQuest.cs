/*
 * Completes once the player has a given building, listening for BUILDING events that carry the
 * building id as the single parameter, with a count of one. On start, the buildings the player
 * already has are subtracted from the remaining count, so an existing building completes the quest
 * at the next Update.
 */
namespace SydaVio.QuestSystem.Quests
{
    using SydaVio.Core;
    using SydaVio.Services.Base;

    public class BuildingQuest : CustomTrackingEventQuest
    {
        public BuildingQuest(QuestSystem system, string building) : base(system, "BUILDING", building, 1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SydaVio.QuestSystem.Quests.BuildingQuest"/> class.
        /// </summary>
        /// <param name="system">System.</param>
        public BuildingQuest(QuestSystem system) : base(system)
        {
        }

        public override void OnQuestStart()
        {
            base.OnQuestStart();
            var buildingCount = GameController.Service<PlayerBaseManager>().GetBuildingCount(this.eventParams[0]);
            // Clamped at zero. Example: a target of 1 with 2 existing buildings gives -1, which
            // becomes 0.
            this.eventCount -= buildingCount;
            if (this.eventCount < 0)
                this.eventCount = 0;
        }

        public override bool ProcessEvent(QuestSystemEvent qEvent)
        {
            var ret = base.ProcessEvent(qEvent);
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
