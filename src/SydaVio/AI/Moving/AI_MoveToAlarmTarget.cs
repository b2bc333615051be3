/*
 * Sends the entity toward an alarm target from the parent's storage, aiming at a point short of
 * the target on the entity's own side. It succeeds when that point is reached, or at once when the
 * entity already stands in the outer half of the target zone.
 */
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Main.AI.Moving;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_MoveToAlarmTarget : AI_BaseMoveNode
    {
        private Vector3 offset;

        public AI_MoveToAlarmTarget(GameEntity entity) : base(entity, false)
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

            switch (status)
            {
                case BTStatus.NODE_READY:
                {
                    status = BTStatus.NODE_RUNNING;
                    entity.ResetMoveType();

                    entity.ResetSpeed();

                    // The offset runs from the target toward the entity, is turned by a random
                    // integer yaw from -10 to 9 degrees, and is scaled by "targetZoneRadius"
                    // (default 15) plus a random -5 to -2; with the default its length is 10 to
                    // 13.
                    offset = Quaternion.Euler(0, Random.Range(-10, 10), 0) * (-target.transform.position + entity.transform.position).normalized *
                             (config.GetFloat("targetZoneRadius", 15) + Random.Range(-5, -1));

                    entity.SetMoveTarget(target.transform.position + offset, 0.1f);

                    var d = entity.GetSimpleDistance(target.gameObject);
                    // Standing between half the radius and the radius (7.5 to 15 by default)
                    // counts as arrived: the move just set is stopped and the node succeeds in the
                    // ready visit.
                    if (d < config.GetFloat("targetZoneRadius", 15) && d > config.GetFloat("targetZoneRadius", 15) / 2)
                    {
                        entity.SetRotateTarget(target.transform);
                        entity.StopMover();
                        status = BTStatus.NODE_SUCCESS;
                    }

                        break;
                }
                case BTStatus.NODE_RUNNING:
                {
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
