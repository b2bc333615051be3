/*
 * Movement leaf that reads a target entity from the parent's storage and walks toward it. The
 * first visit sets a move target at the current weapon's attack distance. Each running visit calls
 * Running and succeeds once the entity no longer has a move target, turning to face the target and
 * stopping.
 */
using SydaVio.BTrees;
using SydaVio.Main.AI.Moving;

namespace SydaVio.Main.AI.Blocks
{
    public class AIBlock_MoveToTargetWithoutLimiter : AI_BaseMoveNode
    {
        public AIBlock_MoveToTargetWithoutLimiter(GameEntity entity, bool isRunEnabled = true) : base(entity, isRunEnabled) { }
        public AIBlock_MoveToTargetWithoutLimiter(GameEntity entity) : this(entity, true) { }

        public override void Visit()
        {
            // These checks run on every visit, even after success, so a target that leaves storage
            // turns a finished node into failure.
            var varName = GetConfigString("var", "target");
            if (!parent.storage.ContainsKey(varName))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            // The as-cast yields null for a stored value that is not a GameEntity, which also
            // fails the node.
            var tg = (parent.storage[varName]) as GameEntity;
            if (tg == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }


            switch (status)
            {
                case BTStatus.NODE_READY:
                    {
                        status = BTStatus.NODE_RUNNING;
                        entity.ResetMoveType();
                        entity.ResetSpeed();
                        entity.SetMoveTarget(tg.gameObject, weaponManager.GetCurrent().GetAttackDistance(0));
                    }
                    break;
                case BTStatus.NODE_RUNNING:
                    {
                        Running(tg);

                        if (!entity.IsHaveMoveTarget())
                        {
                            entity.SetRotateTarget(tg.transform);
                            entity.StopMover();

                            status = BTStatus.NODE_SUCCESS;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
