/*
 * Moves the entity to the bait stored under "target" in the parent's storage, stopping within the
 * current weapon's attack distance. It fails if that bait stops being the entity's priority bait,
 * and it succeeds, facing the bait, when no move target is left.
 */
using SydaVio.BTrees;
using SydaVio.Main.AI.Moving;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_MoveToBaitTarget : AI_BaseMoveNode
    {
        public AI_MoveToBaitTarget(GameEntity entity, bool isRunEnabled = true) : base(entity, isRunEnabled)
        {
        }

        public override void Visit()
        {

            if (!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            GameEntity target = parent.storage["target"] as GameEntity;
            if (target == null)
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
                        // The bait's position is taken once here, so the move goes to where the
                        // bait was at the start.
                        entity.SetMoveTarget(target.gameObject.transform.position, weaponManager.GetCurrent().GetAttackDistance());
                        break;
                    }
                case BTStatus.NODE_RUNNING:
                    {
                        Running(target);
                        // Checked before arrival, so losing priority fails the node even on the
                        // visit the move would have finished.
                        if (!IsHaveTarget(target))
                        {
                            entity.StopMover();
                            status = BTStatus.NODE_FAILURE;
                        }
                        else if (!entity.IsHaveMoveTarget())
                        {
                            entity.SetRotateTarget(target.transform);
                            entity.StopMover();
                            status = BTStatus.NODE_SUCCESS;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Compares GameObjects, so the stored target must be the same object the entity reports as
        /// its priority bait; no bait gives false.
        /// </summary>
        private bool IsHaveTarget(GameEntity target)
        {
            var bait = entity.GetPriorityBait();
            return bait != null && bait.gameObject == target.gameObject;
        }
    }
}
