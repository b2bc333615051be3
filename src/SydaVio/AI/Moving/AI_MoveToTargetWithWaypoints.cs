/*
 * Moves the entity to the stored target and picks the route by whether the target is moving. A
 * moving target is chased directly. A standing one is approached along waypoints from its GroupAi,
 * trimmed by distance. isMoving and isMovingOld track the target's movement between visits, and
 * isChanged makes the next RUNNING visit re-plan whenever that flips. SimpleMove then ends the
 * node once the mover has no target left.
 */
using System.Collections.Generic;
using SydaVio.BTrees;
using SydaVio.Main.AI.GroupAi;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_MoveToTargetWithWaypoints : SydaVio.Main.AI.Moving.AI_BaseMoveNode
    {
        /// <summary>
        /// The target's IsMoving result from this visit and from the previous one; a difference
        /// sets isChanged.
        /// </summary>
        private bool isMoving;
        private bool isMovingOld;
        private bool isChanged;

        /// <summary>
        /// Waypoint objects from the target's GroupAi, reused across plans and refilled by InitWay.
        /// </summary>
        private List<GameObject> wayToTarget = new List<GameObject>();

        public AI_MoveToTargetWithWaypoints(GameEntity entity, bool isRunEnabled = true) : base(entity, isRunEnabled)
        {
            isMoving = false;
        }

        public override void Visit()
        {
            var target = parent.storage["target"] as GameEntity;

            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            if (!CheckIsAngry(target))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:

                    status = BTStatus.NODE_RUNNING;

                    timer = 0;

                    entity.ResetMoveType();
                    entity.ResetSpeed();

                    // Forcing isChanged here makes the first RUNNING visit plan a route, whichever
                    // way the target is moving.
                    isChanged = true;
                    isMoving = isMovingOld = true;

                    wayToTarget.Clear();
                    break;

                case BTStatus.NODE_RUNNING:

                    isMovingOld = isMoving;
                    isMoving = target.IsMoving();

                    if (isMoving != isMovingOld)
                    {
                        isChanged = true;
                    }

                    timer += Time.deltaTime;

                    Running(target);
                    Limiter();

                    // Only a change re-plans, so the mover keeps its current route while the
                    // target's moving state holds.
                    if (isChanged)
                    {
                        if (isMoving)
                        {
                            BeginWithoutGroup(target);
                            isChanged = false;
                        }
                        else
                        {
                            BeginWithGroup(target);
                            isChanged = false;
                        }
                    }

                    SimpleMove();

                    break;
            }
        }

        /// <summary>
        /// Runs on every RUNNING visit after planning; a failed request also puts the parent to
        /// sleep with Sleep(2).
        /// </summary>
        private void SimpleMove()
        {
            if (!entity.IsHaveMoveTarget())
            {
                if (entity.IsGoodRequest())
                {
                    status = BTStatus.NODE_SUCCESS;
                }
                else
                {
                    status = BTStatus.NODE_FAILURE;
                    parent.Sleep(2);
                }
            }
        }

        private void BeginWithoutGroup(GameEntity target)
        {
            entity.SetMoveTarget(target.gameObject, weaponManager.GetCurrent().GetAttackDistance(0));
        }

        private void BeginWithGroup(GameEntity target)
        {
            // Any missing piece needed to build the path fails the node and sleeps the parent with
            // Sleep(3).
            if (target == null || target.gameObject == null || target.GetComponent<GroupAi>() == null || weaponManager.GetCurrent() == null)
            {
                parent.Sleep(3);
                status = BTStatus.NODE_FAILURE;
                return;
            }

            InitWay(target);
            
            if (wayToTarget == null || wayToTarget.Count == 0)
            {
                parent.Sleep(10);
                status = BTStatus.NODE_FAILURE;
                return;
            }

            
            // The condition does not change inside the loop, and Count shrinks as it runs. With
            // four waypoints and the entity closer than GroupAi.GetDistance, the passes at i=0 and
            // i=1 each remove one and i=2 stops, leaving two; farther away nothing is removed.
            for (int i = 0; i < wayToTarget.Count - 1; i++)
            {
                if (wayToTarget.Count > 1 && entity.GetEffectiveDistance(target.gameObject) < target.GetComponent<GroupAi>().GetDistance())
                {
                    wayToTarget.RemoveAt(wayToTarget.Count - 1);
                }
            }

            // The mover takes Transforms, so each waypoint object is mapped to its transform,
            // keeping the order.
            var transforms = new Transform[wayToTarget.Count];

            for (int i = 0; i < wayToTarget.Count; i++)
            {
                transforms[i] = wayToTarget[i].transform;
            }

            entity.SetMoveTarget(transforms, weaponManager.GetCurrent().GetAttackDistance(0));
        }

        /// <summary>
        /// Rebuilds wayToTarget from GetWay; a null result leaves it empty, which BeginWithGroup
        /// treats as failure.
        /// </summary>
        private void InitWay(GameEntity target)
        {
            wayToTarget.Clear();
            var waypoints = target.GetComponent<GroupAi>().GetWay(entity);

            if (waypoints != null)
            {
                foreach (var waypoint in waypoints)
                {
                    wayToTarget.Add(waypoint);
                }
            }
        }
    }
}
