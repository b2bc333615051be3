/*
 * Script node that reads its "event" value and passes it as an event name to the achievement
 * service.
 */
using SydaVio.Achievements;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class AchievementEventAction: QuestPackNode
    {
        public override void Do()
        {
            string eventName = this.GetValueMeta("event") as string;
            GameController.Service<AchievementService>()
                .ProcessEvent(eventName);
        }
    }
}
