/*
 * Leaf that succeeds when entity.IsHaveTarget returns true and fails otherwise, deciding only
 * while ready.
 */
using SydaVio.BTrees;

namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_IsHaveTarget : BTNode
    {
        public AIBlock_IsHaveTarget(GameEntity entity) : base(entity) { }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                if (entity.IsHaveTarget())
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
