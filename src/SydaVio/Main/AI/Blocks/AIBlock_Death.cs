/*
 * Behaviour-tree leaf that, on a visit while ready, kills its entity as an EnemyEntity and then
 * reports success.
 */
using SydaVio.BTrees;
using SydaVio.Entities.Enemies;

namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_Death : BTNode
    {
        public AIBlock_Death(GameEntity entity) : base(entity)
        {
        }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                (entity as EnemyEntity).Kill();
                status = BTStatus.NODE_SUCCESS;
            }
        }
    }
}
