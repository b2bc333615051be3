/*
 * Moves an angry entity to a run-up spot before its charge. On the first visit it faces the target
 * and asks the target's GroupAi for a place assigned to this entity. It queues a move there unless
 * the entity is already nearer the target than that place. Later visits call the base Running step
 * and, when no place was given, roam near the target through Follow; success comes once the mover
 * has no queued target left. A missing key, a null target or a failed CheckIsAngry fails the node
 * on any visit.
 */
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;
using SydaVio.Core;
using SydaVio.BTrees;
using SydaVio.Main.AI.RootMotion;
using SydaVio.Main.AI.GroupAi;

namespace SydaVio.AI.Custom.RootMotionAngryRun
{
    public class AIRM_MoveToAngryRunPosition : AIRM_BaseMove
    {
        /// <summary>
        /// Chosen on the first visit; when false, Follow drives the movement instead.
        /// </summary>
        bool isHaveAPlace;
        IMover mover;

        public AIRM_MoveToAngryRunPosition(GameEntity entity) : base(entity)
        {
            mover = entity.GetComponent<IMover>();
        }

        public override void Visit()
        {
            if (!parent.storage.Contains("target"))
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

            GameObject angryRunPlace;

            switch (status)
            {
                case BTStatus.NODE_READY:
                    {
                        status = BTStatus.NODE_RUNNING;
                        mover.SetRotateTarget(target.transform);
                        angryRunPlace = target.GetComponent<GroupAi>().GetAngryRunPace(entity);

                        if (angryRunPlace != null)
                        {
                            // E.g. the entity is 4 units from the target while the place is 6 from
                            // it: it is already close enough, so the node succeeds without moving.
                            if (entity.GetSimpleDistance(target.gameObject) < target.GetSimpleDistance(angryRunPlace))
                            {
                                status = BTStatus.NODE_SUCCESS;
                                return;
                            }

                            mover.AddTarget(angryRunPlace.transform.position, 0.4f);
                            isHaveAPlace = true;
                        }
                        else
                        {
                            isHaveAPlace = false;
                        }
                        break;
                    }

                case BTStatus.NODE_RUNNING:
                    {
                        Running(target);

                        if (!isHaveAPlace)
                        {
                            Follow(target);
                        }

                        // Status is checked again because Follow may have set failure during this
                        // visit.
                        if (status == BTStatus.NODE_RUNNING && !mover.IsHaveTarget())
                        {
                            status = BTStatus.NODE_SUCCESS;
                        }

                        break;
                    }
            }
        }

        void Follow(GameEntity target)
        {
            if (mover.IsHaveTarget())
            {
                return;
            }

            // Beyond 10 units it heads for a random diagonal point near the target, within 10 it
            // fails, and at exactly 10 neither branch runs and the node keeps running.
            if (entity.GetEffectiveDistance(target.gameObject) > 10f)
            {
                // Integer overload, so this yields 5 to 9; e.g. 7 gives an offset of (±7, 0, ±7),
                // about 9.9 units from the target.
                float randomValue = Random.Range(5, 10);

                var target2 = target.transform.position + new Vector3(Random.value >= 0.5f ? randomValue : -randomValue, 0, Random.value >= 0.5f ? randomValue : -randomValue);

                mover.AddTarget(target2, 0.5f);
            }
            else if (entity.GetEffectiveDistance(target.gameObject) < 10)
            {
                status = BTStatus.NODE_FAILURE;
            }
        }
    }
}
