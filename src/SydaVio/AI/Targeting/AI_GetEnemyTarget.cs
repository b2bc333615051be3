/*
 * A behaviour-tree leaf that picks an enemy and acts only from the ready status. It takes the
 * entity's priority enemy, or else a scanned entity that is attackable and not invisible, which is
 * also added to the entity's targets. The pick goes to the parent's storage under "target".
 */
using SydaVio.BTrees;
using SydaVio.Helpers;

namespace SydaVio.AI.Targeting
{
    public class AI_GetEnemyTarget : BTNode
    {
        public AI_GetEnemyTarget(GameEntity entity) : base(entity)
        {
        }

        public override void Visit()
        {
            if (status != BTStatus.NODE_READY)
            {
                return;
            }

            GameEntity target = entity.GetPriorityEnemy();
            if (target == null)
            {
                target = entity.ScanPriorityEntity();
                if (target != null && InteractionHelper.IsAttackable(target, entity) && !InteractionHelper.IsInvisible(target))
                {
                    entity.AddTarget(target);
                }
                else
                {
                    target = null;
                }
            }

            // Attackability is checked again because a priority enemy skips the checks made on
            // scanned entities.
            if (target == null || !InteractionHelper.IsAttackable(target, entity))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            parent.storage["target"] = target;
            status = BTStatus.NODE_SUCCESS;
        }
    }
}
