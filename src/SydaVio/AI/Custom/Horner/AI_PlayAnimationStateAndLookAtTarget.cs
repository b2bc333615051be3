/*
 * Two behaviour-tree leaf nodes for a charging creature that both read the target from the
 * parent's storage under "target". The first plays a preparation animation, stops the mover and
 * keeps turning toward the target. It finishes after a random wait, which is shorter when health
 * is low. The second steers the mover straight at the target every visit. It finishes when the
 * target can no longer be attacked, comes within a configured distance, or a run time limit
 * passes. On that time limit it sets "needstop" in the parent's storage to true.
 */
using System;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Extensions;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.AI.Custom.Horner
{
    public class AI_PlayAnimationStateAndLookAtTarget : BTNode
	{
        private string animationState;
        private Animator animator;
        private HealthComponent healthComponent;
        private Mover mover;
        /// <summary>
        /// Seconds left in the preparation phase, set once on the first visit and reduced by frame
        /// time while running.
        /// </summary>
        private float timeout;
        public AI_PlayAnimationStateAndLookAtTarget(GameEntity entity, string animationState)
			:base(entity, null)
		{
            this.animationState = animationState;
            animator = entity.GetComponent<Animator>();
            mover = entity.GetComponent<Mover>();
            healthComponent = entity.GetComponent<HealthComponent>();
		}

        /// <summary>
        /// The first visit (READY) sets up the animation, stop and wait. Later visits (RUNNING)
        /// keep facing the target and count the wait down.
        /// </summary>
        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                status = BTStatus.NODE_RUNNING;
                animator.CrossFadeIfExist(animationState, 0, 0);
                mover.Stop();
                // The health percentage picks the wait range. Above "hpAngryRunPercent" (default
                // 0.5) the long range applies (defaults 2–5 s); at or below it the short range
                // applies (defaults 0.1–1 s). With the default threshold, a value of 0.4 picks a
                // wait between 0.1 and 1.
                timeout = healthComponent.GetPercentAmount() > GetConfigFloat("hpAngryRunPercent", 0.5f) ? GetTimeout() : GetLowHpTimeout();

                entity.cachedTransform.AudioPostEvent("Play_HornerEntity_PrepareRun");
            }
            else if (status == BTStatus.NODE_RUNNING)
            {
                // A missing or non-entity value gives null, so the node skips turning but still
                // counts down and still finishes.
                var target = parent.storage["target"] as GameEntity;
                if (target != null)
                {
                    mover.SetRotateTarget(target.transform, 0);
                }

                timeout -= Time.deltaTime;
                // The wait ends on the first frame whose accumulated deltaTime reaches the
                // timeout. The animator is then sent back to "Idle".
                if (timeout <= 0)
                {
                    status = BTStatus.NODE_SUCCESS;
                    animator.CrossFadeIfExist("Idle", 0, 0);
                }
            }
		}

        private float GetTimeout()
        {
            // Unity's float Random.Range, so both configured bounds are possible results.
            return UnityEngine.Random.Range(GetConfigFloat("minRunPrepareTimeout", 2f), GetConfigFloat("maxRunPrepareTimeout", 5f));
        }

        private float GetLowHpTimeout()
        {
            return UnityEngine.Random.Range(GetConfigFloat("minRunPrepareTimeoutLowHP", 0.1f), GetConfigFloat("maxRunPrepareTimeoutLowHP", 1f));
        }

        /// <summary>
        /// Only stops movement; the animator keeps whatever state it is in.
        /// </summary>
        public override void Stop()
        {
            mover.Stop();
        }
	}

    public class AI_RunToTarget : BTNode
    {
        private Mover mover;
        /// <summary>
        /// Unlike the preparation node, this counts up: seconds spent running since the READY
        /// visit.
        /// </summary>
        private float timeout;
        public AI_RunToTarget(GameEntity entity)
            : base(entity, null)
        {
            mover = entity.GetComponent<Mover>();
        }

        public override void Visit()
        {
            switch (status)
            {
                case BTStatus.NODE_READY:
                    status = BTStatus.NODE_RUNNING;
                    entity.SendMessage("OnStartAngryRun", SendMessageOptions.DontRequireReceiver);
                    mover.Stop();
                    // Clears any "needstop" flag left by an earlier run, so it is true only if
                    // this run hits its time limit.
                    parent.storage["needstop"] = false;
                    timeout = 0f;
                    break;
                case BTStatus.NODE_RUNNING:
                    GameEntity target = parent.storage["target"] as GameEntity;
                    // An unattackable target counts as success, not failure, so the sequence goes
                    // on instead of aborting. The distance check below only runs for an attackable
                    // target.
                    if (!InteractionHelper.IsAttackable(target, entity))
                    {
                        status = BTStatus.NODE_SUCCESS;
                        break;
                    }
                    float distance = entity.GetEffectiveDistance(target.gameObject);

                    // Close enough to the target ends the run with success. Otherwise speed, move
                    // type and direction are reapplied every visit.
                    if (distance < GetConfigFloat("angryLockTargetDistance", 0f))
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }
                    else
                    {
                        mover.SetSpeed(GetConfigFloat("angryRunSpeed", 0f));
                        mover.SetMoveType(GetConfigFloat("angryRunType", 0f));
                        // The direction is recomputed from current positions each visit, so the
                        // run tracks a moving target. Normalizing leaves only the heading for the
                        // mover.
                        mover.SetInput((target.transform.position - entity.transform.position).normalized, true);
                    }

                    // This check also runs on the visit that already succeeded through distance.
                    // Exceeding "timeout" (default 10 s) marks "needstop" as true while still
                    // reporting success.
                    timeout += Time.deltaTime;
                    if (timeout > GetConfigFloat("timeout", 10f))
                    {
                        parent.storage["needstop"] = true;
                        status = BTStatus.NODE_SUCCESS;
                    }

                    break;
            }
        }

        public override void OnEvent(object data)
        {
            base.OnEvent(data);

            // A "shakestep" event shakes the current camera, but only while this entity is
            // visible.
            if ((string)data == "shakestep")
            {
                if (entity.IsVisible())
                {
                    SydaVio.Entities.Camera.CameraEntity.current.Shake();
                }
            }
        }
    }
}
