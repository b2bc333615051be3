/*
 * Moves the entity to a point on the line from the target toward the entity, about watchingRadius
 * from the target, then faces the target and stops. Each visit needs a target in the parent's
 * storage for which InteractionHelper.IsPlayNow holds. The first visit sets the destination and
 * can succeed at once. Later visits succeed once the mover no longer holds a target.
 */
using SydaVio.BTrees;
using SydaVio.Components.Character;
using UnityEngine;
using SydaVio.Main.Helpers;
using SydaVio.Helpers;

namespace SydaVio.Main.AI.Custom.Dront
{
    public class AI_MoveToTargetByDistance : BTNode
    {
        private EntityConfig config;
        private Mover mover;
        private Vector3 offset;

        public AI_MoveToTargetByDistance(GameEntity entity) : base(entity)
        {
            this.config = entity.config;
            this.mover = entity.GetComponent<Mover>();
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
            else
            {
                if(!InteractionHelper.IsPlayNow(target))
                {
                    status = BTStatus.NODE_FAILURE;
                    // Clearing the shared key means the next reads of parent.storage find no
                    // target, so this node keeps failing until another target is stored.
                    parent.storage["target"] = null;
                    return;

                }
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                    status = BTStatus.NODE_RUNNING;
                    mover.ResetMoveType();
                    mover.ResetSpeed();
                    
                    // The direction runs from the target to the entity. Example: target at the
                    // origin, entity at (30,0,0), watchingRadius 15: the offset points along +x
                    // with length about 15, so the destination stays on the entity's side of the
                    // target.
                    offset = (-target.transform.position + entity.transform.position).normalized * (config.GetFloat("watchingRadius", 15f) + Random.Range(-1, 0));
                    
                    mover.AddTarget(target.transform.position + offset, .1f);

                    var distance = entity.GetSimpleDistance(target.gameObject);
                    // With watchingRadius 15, any distance strictly between 7.5 and 15 counts as
                    // already in place, so the node stops and succeeds on this first visit.
                    if (distance < config.GetFloat("watchingRadius", 15f) &&
                        distance > config.GetFloat("watchingRadius", 15f) / 2f)
                    {
                        mover.SetRotateTarget(target.transform);
                        mover.Stop();
                        status = BTStatus.NODE_SUCCESS;
                    }

                    return;

                case BTStatus.NODE_RUNNING:

                    if (!mover.IsHaveTarget())
                    {
                        mover.SetRotateTarget(target.transform);
                        mover.Stop();
                        status = BTStatus.NODE_SUCCESS;
                    }

                    break;
            }
        }
    }
}
