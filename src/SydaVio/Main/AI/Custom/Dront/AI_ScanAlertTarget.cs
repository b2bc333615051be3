/*
 * Watches for an entity tagged "alertness" within the target-zone radius that is visible and
 * attackable. It stops, plays the Alert animation and keeps facing that entity. If the entity
 * stays valid long enough, it is handed to the parent's storage as "target". If it stays out of
 * range, invisible or unattackable long enough, the node fails instead. Verify drives both
 * outcomes with two per-frame countdowns, and ResetTimeoutAndTarget reloads them at the start of
 * every scan.
 */
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Components.Character;
using UnityEngine;
using System.Collections.Generic;

namespace SydaVio.Main.AI.Custom.Dront
{
    public class AI_ScanAlertTarget : BTNode
    {
        /// <summary>
        /// Seconds of valid contact still needed before success. Only decreases while the target is
        /// in range and valid.
        /// </summary>
        private float timeout;
        /// <summary>
        /// Seconds of lost contact still allowed. It is not restored when the target comes back, so
        /// all out-of-range time in one run adds up.
        /// </summary>
        private float exitTimeout;
        GameEntity target;

        private Mover mover;
        private Animator animator;
        private Vision vision;
        private float radius;

        private List<GameEntity> sortedList;


        public AI_ScanAlertTarget(GameEntity entity) : base(entity)
        {
            target = null;
            mover = entity.GetComponent<Mover>();
            animator = entity.GetComponent<Animator>();
            vision = entity.GetComponent<Vision>();
            sortedList = new List<GameEntity>();
        }

        /// <summary>
        /// Reloads the countdowns and radius from config, with defaults of 5 s, 8 units and 4 s.
        /// Because it runs on every READY visit, each new scan starts with full timers.
        /// </summary>
        public void ResetTimeoutAndTarget()
        {
            timeout = entity.config.GetFloat("targetZoneTimeout", 5f);
            radius = entity.config.GetFloat("targetZoneRadius", 8f);
            exitTimeout = entity.config.GetFloat("targetZoneExitTimeout", 4f);
        }

        public override void Stop()
        {
            StopAnimation();
        }

        public override void Visit()
        {
            switch (status)
            {
                case BTStatus.NODE_READY:

                    // An entity that already has a priority alarm enemy skips the scan and fails.
                    if (entity.GetPriorityAlarmEnemy() != null)
                    {
                        status = BTStatus.NODE_FAILURE;
                        return;
                    }

                    ResetTimeoutAndTarget();
                    var result = vision.GetVisibleEntitiesByRSTag("alertness", radius);
                    sortedList.Clear();
                    for(int i = 0; i < result.Length; i++)
                    {
                        if (!InteractionHelper.IsInvisible(result[i]) && InteractionHelper.IsAttackable(result[i], entity))
                        {
                            sortedList.Add(result[i]);
                        }
                    }
                    

                    if (sortedList.Count > 0)
                    {
                        // Takes the first entry that survived the filter, in the order the Vision
                        // component returned them; no further ordering is applied.
                        target = sortedList[0];
                        status = BTStatus.NODE_RUNNING;
                        mover.Stop();
                        PlayAnimation();
                    }
                    else
                    {
                        target = null;
                        status = BTStatus.NODE_FAILURE;
                        // With no candidate, the node fails and calls Sleep with half a second.
                        Sleep(.5f);
                    }

                    break;

                case BTStatus.NODE_RUNNING:
                    
                    mover.SetRotateTarget(target.transform);
                    Verify();

                    break;
            }
        }

        public void Verify()
        {
            // With the defaults, a target that stays in range for 5 seconds of frames is accepted.
            // If the target is out of range or invalid for 4 seconds in total, the node fails.
            if (target.GetSimpleDistance(entity.gameObject) > radius || InteractionHelper.IsInvisible(target) || !InteractionHelper.IsAttackable(target, entity))
            {
                exitTimeout -= Time.deltaTime;
                if (exitTimeout < 0)
                {
                    StopAnimation();
                    status = BTStatus.NODE_FAILURE;
                }
            }
            else
            {
                timeout -= Time.deltaTime;

                if (timeout < 0)
                {
                    StopAnimation();
                    // Publishes the target under the same "target" key that the move nodes in this
                    // document read from their parent's storage.
                    parent.storage["target"] = target;
                    status = BTStatus.NODE_SUCCESS;
                }
            }
        }

        void StopAnimation()
        {
            if (animator != null)
                animator.CrossFadeIfExist("Idle");
        }
        void PlayAnimation()
        {
            // Alert is cross-faded only when layer 0 has that state. StopAnimation always goes
            // back to Idle.
            if (animator != null && animator.HasState(0, Animator.StringToHash("Alert")))
                animator.CrossFadeIfExist("Alert");
        }
    }
}
