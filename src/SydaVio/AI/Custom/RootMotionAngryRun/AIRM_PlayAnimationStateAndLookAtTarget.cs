/*
 * Plays a wind-up animation state while keeping the entity turned toward the target, then succeeds
 * after a random wait. The first visit starts the state, halts movement, picks the wait from a
 * longer range when health is above the configured fraction and from a short range otherwise, and
 * posts a sound event. Later visits count the wait down by frame time and crossfade to "Move" when
 * it runs out.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Components.Character;
using SydaVio.Main.Interfaces;

namespace SydaVio.AI.Custom.RootMotionAngryRun
{
    public class AIRM_PlayAnimationStateAndLookAtTarget : BTNode
    {
        string animationState;
        Animator animator;
        private HealthComponent healthComponent;
        private IMover mover;
        float timeout;

        public AIRM_PlayAnimationStateAndLookAtTarget(GameEntity entity, string animationState) : base(entity)
        {
            this.animationState = animationState;
            this.animator= entity.GetComponent<Animator>();
            mover = entity.GetComponent<IMover>();
            healthComponent = entity.GetComponent<HealthComponent>();
        }

        public override void Visit()
        {
            if(status == BTStatus.NODE_READY)
            {
                status = BTStatus.NODE_RUNNING;
                animator.CrossFadeIfExist(animationState,0);
                mover.Stop();
                // E.g. with the default threshold 0.5, a health amount of 0.8 draws 2–5 s and 0.3
                // draws 0.1–1 s.
                timeout = healthComponent.GetPercentAmount() > GetConfigFloat("hpAngryRunPercent", 0.5f) ? GetTimeout() : GetLowHpTimeout();
                entity.cachedTransform.AudioPostEvent("Play_HornerEntity_PrepareRun");
            }
            else if(status == BTStatus.NODE_RUNNING)
            {
                var target = parent.storage["target"] as GameEntity;

                // Turning is refreshed on each running visit; a null target only skips the turn
                // while the countdown goes on.
                if (target != null)
                {
                    mover.SetRotateTarget(target.transform);
                }

                timeout -= Time.deltaTime;

                if(timeout <= 0)
                {
                    status = BTStatus.NODE_SUCCESS;
                    animator.CrossFadeIfExist("Move", 0);
                }
            }
        }

        float GetTimeout()
        {
            return UnityEngine.Random.Range(GetConfigFloat("minRunPrepareTimeout", 2), GetConfigFloat("maxRunPrepareTimeout", 5));
        }

        float GetLowHpTimeout()
        {
            return UnityEngine.Random.Range(GetConfigFloat("minRunPrepareTimeoutLowHP", 0.1f), GetConfigFloat("maxRunPrepareTimeoutLowHP", 1));
        }

        public override void Stop()
        {
            mover.Stop();
        }
    }
}
