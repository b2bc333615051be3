/*
 * Decorator that visits its first child and reports the opposite result: child success becomes
 * failure, any other non-running status becomes success, and running passes through.
 */
using SydaVio.BTrees;

namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_InverseStatus : BTNode
    {
        public AIBlock_InverseStatus(GameEntity entity, BTNode[] childNodes) : base(entity, childNodes) { }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY || status == BTStatus.NODE_RUNNING)
            {
                childNodes[0].Visit();
                if (childNodes[0].status == BTStatus.NODE_RUNNING)
                    status = BTStatus.NODE_RUNNING;
                else
                    status = childNodes[0].status == BTStatus.NODE_SUCCESS ? BTStatus.NODE_FAILURE : BTStatus.NODE_SUCCESS;
            }
        }
    }
}
