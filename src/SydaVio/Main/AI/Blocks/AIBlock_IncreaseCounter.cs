/*
 * Leaf that adds one to an int counter in the entity's sharedData, creating it at 0 first, and
 * succeeds in the same visit; a missing counter ends at 1.
 */
using SydaVio.BTrees;

namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_IncreaseCounter : BTNode
    {
        public AIBlock_IncreaseCounter(GameEntity entity) : base(entity) { }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                var counter = GetConfigString("counter");
                if (!entity.sharedData.ContainsKey(counter))
                {
                    entity.sharedData.Add(counter, 0);
                }
                var value = (int)entity.sharedData[counter];
                value++;
                entity.sharedData[counter] = value;

                status = BTStatus.NODE_SUCCESS;
            }
        }
    }
}
