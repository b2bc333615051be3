/*
 * Move node that walks the entity to the target stored under "target" in the parent's storage,
 * using the default move type and speed. The first visit sets the move target and switches to
 * running. Later visits call Running and succeed once the entity has no move target left; the
 * entity then faces the target and the mover stops. A missing or null target fails the node on any
 * visit.
 */
using SydaVio;
using SydaVio.BTrees;
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Main.AI.Moving
{
    public class AI_FollowingNotRun : AI_BaseMoveNode
    {
        private float distance;
        public AI_FollowingNotRun(GameEntity entity, float distance) : base(entity, false)
        {
            this.distance = distance;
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
            
            if(status == BTStatus.NODE_READY)
            {
                status = BTStatus.NODE_RUNNING;
                entity.ResetMoveType();
                entity.ResetSpeed();
                entity.SetMoveTarget(target.gameObject, distance);
            }
            else if(status == BTStatus.NODE_RUNNING)
            {
                Running(target);
                if (!entity.IsHaveMoveTarget())
                {
                    entity.SetRotateTarget(target.transform, 0);
                    entity.StopMover();
                    status = BTStatus.NODE_SUCCESS;
                }
            }
        }
    }
}
