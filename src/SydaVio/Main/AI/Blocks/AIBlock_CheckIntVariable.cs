/*
 * Behavior-tree leaf that compares an int in the entity's sharedData with a configured constant,
 * deciding success or failure in one visit while ready.
 */
using SydaVio.BTrees;

namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_CheckIntVariable : BTNode
    {
        public AIBlock_CheckIntVariable(GameEntity entity) : base(entity) { }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                var counter = GetConfigString("counter");
                // A missing counter is created as 0 so the lookup below finds a value; the stored
                // object must be a boxed int or the cast throws.
                if (!entity.sharedData.ContainsKey(counter))
                {
                    entity.sharedData.Add(counter, 0);
                }
                var value = (int)entity.sharedData[counter];

                // Mode "greater" or "less"; any other text means equality. For example, stored 3,
                // mode greater, value 2 succeeds.
                var comp = GetConfigString("mode", "greater");
                bool result = false;
                var consValue = GetConfigInt("value", 0);
                if (comp == "greater")
                {
                    result = value > consValue;
                }
                else
                if (comp == "less")
                {
                    result = value < consValue;
                }
                else
                {
                    result = value == consValue;
                }


                if (result)
                {
                    status = BTStatus.NODE_SUCCESS;
                }
                else
                {
                    status = BTStatus.NODE_FAILURE;
                }


            }
        }
    }
}
