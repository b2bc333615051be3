/*
 * Leaf that keeps the entity's Sleeper asleep while running. Visit never sets success or failure,
 * so only Stop ends it, and Stop wakes the sleeper.
 */
using SydaVio.BTrees;
using SydaVio.Components.Character;

namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_ForceSleep : BTNode
    {
        public AIBlock_ForceSleep(GameEntity entity) : base(entity) { }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                // Ready moves straight into running within the same visit, so the first visit
                // already starts sleep.
                status = BTStatus.NODE_RUNNING;
            }

            if (status == BTStatus.NODE_RUNNING)
            {
                if (!entity.GetComponent<Sleeper>().IsSleeping())
                {
                    entity.GetComponent<Sleeper>().StartSleep();
                }
            }
        }

        public override void Stop()
        {
            base.Stop();
            entity.GetComponent<Sleeper>().StopSleep(true);
        }
    }
}
