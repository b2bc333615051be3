/*
 * Completes as soon as the current character's health component reports a percent amount above
 * 0.99, or otherwise after one GADGET_USE event naming the given item. IsComplete reads the health
 * on every call, so the quest switches to COMPLETED on the first Update that finds the character
 * near full health.
 */
namespace SydaVio.QuestSystem.Quests
{
    using SydaVio.Core;
    using SydaVio.Services.Base;

    public class FullHealthQuest : CustomTrackingEventQuest
    {
        public FullHealthQuest(QuestSystem system, string item) : base(system, "GADGET_USE", item, 1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SydaVio.QuestSystem.Quests.FullHealthQuest"/> class.
        /// </summary>
        /// <param name="system">System.</param>
        public FullHealthQuest(QuestSystem system) : base(system)
        {
        }

        public override void OnQuestStart()
        {
            base.OnQuestStart();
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

        public override bool IsComplete()
        {
            // Requires a player entity with a current character; the health check does not change
            // eventCount.
            if (GameController.instance.playerEntity.GetCurrentCharacter().cachedHealthComponent.GetPercentAmount() > 0.99f)
            {
                return true;
            }

            return base.IsComplete();
        }
    }
}
