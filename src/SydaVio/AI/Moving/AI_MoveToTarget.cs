/*
 * Drives the entity toward the GameEntity stored under "target" in the parent's storage, one
 * behaviour-tree step per visit. The first visit from READY resets move type and speed and sets a
 * move target. Later visits tick the timer and the base helpers until the mover drops the target,
 * then report success or failure.
 */
using SydaVio.BTrees;
using SydaVio.Main.AI.Moving;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_MoveToTarget : AI_BaseMoveNode
    {
        public AI_MoveToTarget(GameEntity entity, bool isRunEnabled = true) : base(entity, isRunEnabled)
        {
        }

        public override void Visit()
        {
            if (!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            var target = parent.storage["target"] as GameEntity;

            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            // Every visit re-checks the target, so an entity that is no longer angry at it fails
            // even in the middle of the move.
            if (!CheckIsAngry(target))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:

                    status = BTStatus.NODE_RUNNING;

                    entity.ResetMoveType();
                    entity.ResetSpeed();

                    // The stop distance is the current weapon's attack distance, so the entity
                    // halts within reach of the target rather than on top of it.
                    var weaponDistance = weaponManager.GetCurrent().GetAttackDistance(0);
                    entity.SetMoveTarget(target.gameObject, weaponDistance);

                    timer = 0;
                    break;
                case BTStatus.NODE_RUNNING:

                    timer += Time.deltaTime;

                    Running(target);
                    Limiter();

                    // With no move target left, IsGoodRequest decides the outcome: a good request
                    // turns the entity to face the target and succeeds, and a bad one fails; while
                    // a move target remains the node stays RUNNING.
                    if (!entity.IsHaveMoveTarget() && entity.IsGoodRequest())
                    {
                        entity.SetRotateTarget(target.transform, 0);
                        status = BTStatus.NODE_SUCCESS;
                    }
                    else if (!entity.IsHaveMoveTarget() && !entity.IsGoodRequest())
                    {
                        status = BTStatus.NODE_FAILURE;
                    }

                    break;
            }
        }
    }
}
