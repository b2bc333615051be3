/*
 * Move node like the not-run follower, but it matches the target's pace. On the first visit it
 * sets move type 0, copies the speed of the target's Mover, and walks to within the given
 * distance. The speed is copied only once, so later changes in the target's speed are not
 * followed. Running visits succeed once no move target remains; the entity then faces the target
 * and the mover stops. A missing or null target fails the node.
 */
using SydaVio;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Main.AI.Moving
{
    public class AI_MechFollowing : AI_BaseMoveNode
    {
        private float distance;
        public AI_MechFollowing(GameEntity entity, float distance, bool isRunEnabled = true) : base(entity, isRunEnabled)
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
                entity.SetMoveType(0);
                entity.SetSpeed(target.GetComponent<Mover>().GetSpeed());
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
