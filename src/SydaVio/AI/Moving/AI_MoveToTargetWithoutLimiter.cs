/*
 * Chases the eatable entity stored under "target" in the parent's storage, stopping within the
 * current weapon's attack distance. It succeeds, facing the target, once the move target is gone.
 */
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Main.AI.Moving;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_MoveToTargetWithoutLimiter : AI_BaseMoveNode
    {

        public AI_MoveToTargetWithoutLimiter(GameEntity entity, bool isRunEnabled = true) : base(entity, isRunEnabled)
        {
        }

        public override void Visit()
        {

            if (parent.storage.ContainsKey("target") == false)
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

            // Eatability is rechecked on each visit, so the node fails as soon as the target is no
            // longer eatable.
            if (!InteractionHelper.IsEatable(target))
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

                        // Passes the target's GameObject rather than a position taken once.
                        entity.SetMoveTarget(target.gameObject, weaponManager.GetCurrent().GetAttackDistance());

                        break;
                    }
                case BTStatus.NODE_RUNNING:
                    {

                        // Running is called before the arrival check on every running visit.
                        Running(target);

                        if (!entity.IsHaveMoveTarget())
                        {
                            entity.SetRotateTarget(target.transform);
                            entity.StopMover();
                            status = BTStatus.NODE_SUCCESS;
                        }
                        break;
                    }
            }
        }
    }
}
