/*
 * Chases the stored priority enemy in one of two ways, picked by whether the target is moving.
 * While the target moves, it heads straight at it. While the target stands still, it follows a
 * waypoint list taken from the target's GroupAi. The route is rebuilt only when the target's
 * moving state flips. SimpleMove ends the node when the mover runs out of destinations.
 */
using System.Collections.Generic;
using SydaVio.Main.AI.GroupAi;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Main.Interfaces;
using UnityEngine;
using SydaVio.Main.Helpers;
using SydaVio.Components.Weapons;

namespace SydaVio.Main.AI.RootMotion
{
    public class AIRM_MoveToTargetWithWaypoints : AIRM_BaseMove
    {
        /// <summary>
        /// Waypoints copied from GroupAi.GetWay. Rebuilt on each switch to grouped movement.
        /// </summary>
        private List<GameObject> wayToTarget = new List<GameObject>();
        private bool isMoving;
        private bool isMovingOld;
        /// <summary>
        /// Set when the route must be rebuilt on the next running visit.
        /// </summary>
        private bool isChanged;
        
        public AIRM_MoveToTargetWithWaypoints(GameEntity entity) : base(entity)
        {
            isMoving = false;
        }

        public override void Visit()
        {
            if(!parent.storage.ContainsKey("target"))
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
                    this.isChanged = true;
                    // Marking isChanged makes the first running visit build a route. That route
                    // follows the target's moving state seen on that visit.
                    isMoving = isMovingOld = true;
                    wayToTarget.Clear();
                    return;

                case BTStatus.NODE_RUNNING:
                    isMovingOld = isMoving;
                    // Detects when the target starts or stops moving, so the route is rebuilt only
                    // on such a flip and not every frame.
                    isMoving = target.IsMoving();
                    if(isMoving != isMovingOld)
                    {
                        isChanged = true;
                    }

                    Running(target);
                    if(isChanged)
                    {
                        if(isMoving)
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
        /// Ends the node once the entity holds no move target. IsGoodRequest picks success, or
        /// failure plus a 2-second parent Sleep.
        /// </summary>
        private void SimpleMove()
        {
            if(!entity.IsHaveMoveTarget())
            {
                if(entity.IsGoodRequest())
                {
                    status = BTStatus.NODE_SUCCESS;
                }
                else 
                {
                    status = BTStatus.NODE_FAILURE;
                    parent.Sleep(2f);
                }
            }
        }

        private void BeginWithoutGroup(GameEntity target)
        {
            // Direct chase that stops at the current weapon's attack distance for index 0.
            entity.SetMoveTarget(target.gameObject, this.weaponManager.GetCurrent().GetAttackDistance(0));
        }

        private void BeginWithGroup(GameEntity target)
        {
            InitWay(target);
            if(wayToTarget.Count == 0)
            {
                // With no waypoints, the parent is put to Sleep for 10 seconds and the node fails.
                parent.Sleep(10f);
                status = BTStatus.NODE_FAILURE;
                return;
            }

            // Drops trailing waypoints when the entity is already closer than GroupAi.GetDistance.
            // The distance is checked once per pass, and the loop bound shrinks with each removal,
            // so four waypoints become two.
            for(int i = 0; i < wayToTarget.Count - 1; i++)
            {
                if(wayToTarget.Count > 1 &&
                   entity.GetEffectiveDistance(target.gameObject) < target.GetComponent<GroupAi.GroupAi>().GetDistance())
                    wayToTarget.RemoveAt(wayToTarget.Count - 1);
            }

            var targetList = new Transform[wayToTarget.Count];
            for(int i = 0; i < wayToTarget.Count; i++)
                targetList[i] = wayToTarget[i].transform;

            // Passes the waypoint transforms in order, with the weapon attack distance as the stop
            // distance.
            entity.SetMoveTarget(targetList, this.weaponManager.GetCurrent().GetAttackDistance(0));
        }

        /// <summary>
        /// Leaves the list empty when the target has no GroupAi or GetWay returns null.
        /// </summary>
        private void InitWay(GameEntity target)
        {
            wayToTarget.Clear();
            var GroupAI = target.GetComponent<GroupAi.GroupAi>();
            if(GroupAI != null)
            {
                var way = GroupAI.GetWay(entity);
                if(way != null)
                    foreach(var obj in way)
                        this.wayToTarget.Add(obj);
                    
            }
        }
    }
}
