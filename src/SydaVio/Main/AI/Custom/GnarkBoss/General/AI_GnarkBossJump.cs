/*
 * A behaviour-tree leaf that makes the boss leap at its target. On the first visit it stops the
 * boss, turns it toward the target, starts the animation and switches collision off. Later visits
 * wait out the weapon's start timeout, then send the mover to a landing point at a speed that
 * covers the distance in the air time. OnStop restores speed and collision on success and on a
 * Stop while running. The target is read from the parent's storage on every visit.
 */
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Main.AI.Custom.GnarkBoss.General
{
    public class AI_GnarkBossJump : BTNode
    {
        private readonly string animationName;
        private readonly Animator animator;
        private readonly Mover mover;
        private readonly WeaponManager weaponManager;

        private GameEntity target;
        private bool isAnimationStarted;
        private bool isInAir;
        private float startTimeout;
        private float airTime;

        public AI_GnarkBossJump(GameEntity entity, string animationName) : base(entity)
        {
            this.animationName = animationName;
            animator = entity.GetComponent<Animator>();
            mover = entity.GetComponent<Mover>();
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void Visit()
        {
            target = parent.storage["target"] as GameEntity;
            if (target == null)
            {
                Stop();
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                    status = BTStatus.NODE_RUNNING;
                    isAnimationStarted = false;
                    isInAir = false;
                    // Both timeouts come from the current weapon's config: the start timeout
                    // defaults to 0 (take off at once) and the air time to 0.5 s.
                    startTimeout = weaponManager.GetCurrent().config.GetFloat("action_timeout_start", 0f);
                    airTime = weaponManager.GetCurrent().config.GetFloat("action_timeout_air", 0.5f);
                    mover.Stop();
                    mover.SetRotateTarget(target.cachedTransform.position);
                    animator.CrossFadeIfExist(animationName, 0f);
                    mover.DisableCollision();
                    break;

                case BTStatus.NODE_RUNNING:
                    startTimeout -= Time.deltaTime;
                    if (!isInAir && startTimeout <= 0f)
                    {
                        Vector3 landing = GetLandingPoint();
                        mover.AddTarget(landing, 0.4f);
                        // Speed is distance over air time, so the move lasts airTime seconds: 6
                        // units with 0.5 s gives 12. The 0.01 floor keeps a zero air time from
                        // dividing by zero.
                        mover.SetSpeed((landing - entity.cachedTransform.position).magnitude / Mathf.Max(airTime, 0.01f));
                        isInAir = true;
                    }

                    bool isPlaying = animator.GetCurrentAnimatorStateInfo(0).IsName(animationName);
                    isAnimationStarted |= isPlaying;
                    // startTimeout keeps falling past zero, so startTimeout + airTime ≤ 0 means
                    // airTime has passed since take-off. With 0.2 and 0.5, a jump whose animation
                    // was never seen playing ends at 0.7 s.
                    if ((isAnimationStarted || startTimeout + airTime <= 0f) && !isPlaying)
                    {
                        OnStop();
                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
            }
        }

        public override void OnEvent(object evdata)
        {
            if ((string)evdata == "punch" && target != null)
            {
                Vector3 direction = (target.transform.position - entity.transform.position).normalized;
                weaponManager.GetCurrent().OnAnimationAttack(0, entity.transform.position + direction, target, false);
            }

            base.OnEvent(evdata);
        }

        public override void Stop()
        {
            if (status == BTStatus.NODE_RUNNING)
            {
                OnStop();
            }
        }

        private Vector3 GetLandingPoint()
        {
            Vector3 direction = target.cachedTransform.position - entity.cachedTransform.position;
            direction.y = 0f;
            // Stops range short of the target on the flat line from boss to target: boss at
            // (0,0,0), target at (10,0,0) and range 2 give (8,0,0). Range 0 lands on the target.
            return target.cachedTransform.position - direction.normalized * weaponManager.GetCurrent().config.GetFloat("range", 0f);
        }

        private void OnStop()
        {
            mover.ResetSpeed();
            mover.EnableCollision();
            mover.Stop();
        }
    }
}
