/*
 * Performs the jump motion toward the stored target. On the first visit it takes a flat direction
 * to the target, reads lookBeforeStop from the weapon config and triggers the weapon's attack. On
 * later visits it drives the mover along that direction at jumpSpeed, scaled by the animator's
 * speed_curve. It succeeds once a state tagged "punch" has started and then ended. Animation
 * events steer it: "stoplook" fixes the direction, and "punch" delivers the weapon hit.
 */
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.AI.Fight
{
    class AI_MakeJump : BTNode
    {
        private Animator animator;
        private Mover mover;
        private WeaponManager weaponManager;
        /// <summary>
        /// Latch that stays false until the animator has entered a "punch"-tagged state.
        /// </summary>
        private bool isAnimationStarted;
        /// <summary>
        /// Horizontal unit direction of the jump.
        /// </summary>
        private Vector3 dv;
        private bool lookBeforeStop;
        private GameEntity target;

        public AI_MakeJump(GameEntity entity) : base(entity)
        {
            animator = entity.GetComponent<Animator>();
            mover = entity.GetComponent<Mover>();
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void Visit()
        {
            // These guards run on every visit, so losing the target mid-jump fails the node.
            if (!parent.storage.Contains("target"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            target = parent.storage["target"] as GameEntity;
            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                    dv = target.transform.position - entity.transform.position;
                    dv.y = 0f;
                    dv.Normalize();
                    status = BTStatus.NODE_RUNNING;
                    isAnimationStarted = false;
                    // Read once per jump; when true, the direction follows the target until a
                    // "stoplook" event.
                    lookBeforeStop = weaponManager.GetCurrent().config.GetBool("lookBeforeStop", false);
                    weaponManager.GetCurrent().Attack();
                    break;

                case BTStatus.NODE_RUNNING:
                    if (lookBeforeStop)
                    {
                        dv = target.cachedTransform.position - entity.cachedTransform.position;
                        dv.y = 0f;
                        dv.Normalize();
                        mover.SetRotateTarget(target.cachedTransform.position);
                    }

                    mover.SetSpeed(weaponManager.GetCurrent().config.GetFloat("jumpSpeed"));
                    // speed_curve scales the input vector, so a curve value of 0 holds the entity
                    // in place.
                    mover.SetInput(dv * animator.GetFloat("speed_curve"), true);

                    if (!isAnimationStarted)
                    {
                        isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
                    }

                    // Success needs both the entry and the exit of the punch state; if that state
                    // never starts, the node stays running.
                    if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
                    {
                        mover.Stop();
                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
            }
        }

        public override void OnEvent(object evdata)
        {
            string eventName = (string)evdata;

            if (eventName == "stoplook")
            {
                // Recomputes the direction once and stops tracking, so the rest of the jump keeps
                // this fixed heading.
                dv = target.transform.position - entity.transform.position;
                dv.y = 0f;
                dv.Normalize();
                lookBeforeStop = false;
            }

            if (eventName == "punch")
            {
                if (target != null)
                {
                    // The hit point lies one unit from the entity toward the target; this
                    // direction keeps its height. For a target 10 units east, the point is 1 unit
                    // east.
                    Vector3 attackDir = (target.transform.position - entity.transform.position);
                    attackDir.Normalize();
                    weaponManager.GetCurrent().OnAnimationAttack(0, entity.transform.position + attackDir, target);
                }
            }

            base.OnEvent(evdata);
        }

        public override void Stop()
        {
            // Cross-fades to "Idle" to break off any jump animation still playing.
            animator.CrossFadeIfExist("Idle", 0f);
        }
    }
}
