/*
 * Runs one boss combo as a state machine driven both by Visit ticks and by animation events. Visit
 * starts the weapon attack and chooses CHARGE or ATTACK by distance, then steers the mover toward
 * the target on each tick. OnEvent counts "punch" events, and after the third one on a
 * ComboMeleeWeapon it switches to MISS or DONE, depending on whether the last punch missed. Both
 * paths lead to END, which succeeds once the animator leaves its punch-tagged state. Animated
 * rotation is switched off for the combo and restored from entity config on success or in Stop.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Extensions;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossFastAttackNode : BTNode
    {   
        /// <summary>
        /// CHARGE closes distance before the combo, and ATTACK drives it. MISS and DONE each fire
        /// one animator trigger and move on. MISS_LOOP waits out the miss timeout, and END waits
        /// for the punch animation to finish.
        /// </summary>
        private enum FastAttackState
        {
            ATTACK,
            MISS,
            MISS_LOOP,
            DONE,
            END,
            CHARGE
        }

        private Mover mover;
        private Animator animator;
        private WeaponManager weaponManager;
        
        private bool isAnimationStarted;
        /// <summary>
        /// Cleared by the "punch" event. While it or lookBeforeStop is set, ATTACK keeps turning
        /// toward targetTransform.
        /// </summary>
        private bool lookAtTargetBeforePunch;
        /// <summary>
        /// Cleared by the "stoplook" event.
        /// </summary>
        private bool lookBeforeStop;
        /// <summary>
        /// Captured at start, so ATTACK's rotation follows the target the combo began with.
        /// </summary>
        private Transform targetTransform;
        /// <summary>
        /// Flattened movement direction, kept across visits so the previous direction is reused on
        /// ticks where the target is null.
        /// </summary>
        private Vector3 dv;

        /// <summary>
        /// Counts "punch" events handled with a live target. Reaching exactly 3 ends the combo on a
        /// ComboMeleeWeapon.
        /// </summary>
        private int punchCount;
        private bool endTriggerEnabled;

        /// <summary>
        /// Seconds left in MISS_LOOP. It is reloaded from the weapon's waitMissTimeout (default 5)
        /// every time the node starts.
        /// </summary>
        private float timeout;
        private FastAttackState state;

        public AI_GnarkBossFastAttackNode(GameEntity entity)
            : base(entity)
        {
            mover = entity.GetComponent<Mover>();
            animator = entity.GetComponent<Animator>();
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void Visit()
        {
            // Read from the parent's shared storage on every visit rather than cached, so a target
            // written there by another node is picked up on the next tick.
            GameEntity localTarget = parent.storage["target"] as GameEntity;

            switch (status)
            {
                case BTStatus.NODE_READY:
                {
                    status = BTStatus.NODE_RUNNING;
                    isAnimationStarted = false;

                    // Optional initial turn toward the target, enabled per weapon through its
                    // config.
                    if (weaponManager.GetCurrent().config.GetBool("lookBeforeAttack", false))
                    {
                        if (localTarget != null)
                        {
                            mover.SetRotateTarget(localTarget.transform, Mover.alertedRotationSpeed);
                        }
                    }

                    lookAtTargetBeforePunch = weaponManager.GetCurrent().config.GetBool("lookBeforePunch", false);
                    lookBeforeStop = weaponManager.GetCurrent().config.GetBool("lookBeforeStop", false);

                    targetTransform = localTarget.transform;
                    if(status != BTStatus.NODE_FAILURE)
                    {
                        weaponManager.GetCurrent().Attack();
                    }
                    
                    punchCount = 0;
                    endTriggerEnabled = false;
                    // Reset on each start so a previous combo's countdown does not carry over.
                    timeout = weaponManager.GetCurrent().config.GetFloat("waitMissTimeout", 5f);

                    // Animated rotation stays off for the whole combo. END and Stop restore it
                    // from entity config.
                    mover.rotateAnimated = false;

                    // Example: with attack distance 3, a target 2.5 away gives ATTACK, and one 6
                    // away gives CHARGE. The animator's Charge bool mirrors the choice.
                    state = (entity.GetSimpleDistance(localTarget.gameObject) <= weaponManager.GetCurrent().GetAttackDistance()) ? FastAttackState.ATTACK : FastAttackState.CHARGE;
                    animator.SetBool("Charge", state == FastAttackState.CHARGE);

                    break;
                }

                case BTStatus.NODE_RUNNING:
                {
                    if (!isAnimationStarted)
                    {
                        isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
                    }

                    switch (state)
                    {
                        case FastAttackState.CHARGE:
                        {
                            if (localTarget != null)
                            {
                                dv = localTarget.cachedTransform.position - entity.cachedTransform.position;
                                // Zeroing y keeps movement horizontal, and normalizing makes dv a
                                // unit direction.
                                dv.y = 0;
                                dv.Normalize();
                            }

                            mover.SetSpeed(weaponManager.GetCurrent().config.GetFloat("chargeComboMoveSpeed", 0f));
                            // When the animator has a speed_curve parameter, its current value
                            // scales the input so the push follows the animation. Otherwise the
                            // unit direction is used as is.
                            if (entity.IsAnimatorParameterExists("speed_curve"))
                            {
                                mover.SetInput(dv * animator.GetFloat("speed_curve"), true);
                            }
                            else
                            {
                                mover.SetInput(dv * 1f, true);   
                            }

                            // Once the animator is in any state not named Charge, the node moves
                            // to ATTACK. Nothing in Visit sets CHARGE again after the start.
                            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Charge"))
                            {
                                state = FastAttackState.ATTACK;
                            }

                            break;
                        }
                        case FastAttackState.ATTACK:
                        {
                            if(localTarget != null)
                            {
                                dv = localTarget.transform.position - entity.transform.position;
                                dv.y = 0;
                                dv.Normalize();
                            }
                            
                            // Same steering as CHARGE but with the weapon's comboMoveSpeed. ATTACK
                            // has no exit here; only the third counted "punch" in OnEvent moves it
                            // on.
                            mover.SetSpeed(weaponManager.GetCurrent().config.GetFloat("comboMoveSpeed", 0f));
                            if (entity.IsAnimatorParameterExists("speed_curve"))
                            {
                                mover.SetInput(dv * animator.GetFloat("speed_curve"), true);
                            }
                            else
                            {
                                mover.SetInput(dv * 1f, true);
                            }

                            // Rotation keeps tracking until both flags are cleared by the "punch"
                            // and "stoplook" events.
                            if (lookAtTargetBeforePunch || lookBeforeStop)
                            {
                                mover.SetRotateTarget(targetTransform, Mover.alertedRotationSpeed);
                            }
                            break;
                        }
                        case FastAttackState.MISS:
                        {
                            // The trigger is set once, then MISS_LOOP takes over so it is not set
                            // again on later ticks.
                            animator.SetTrigger("comboMiss");
                            state = FastAttackState.MISS_LOOP;
                            break;
                        }
                        case FastAttackState.MISS_LOOP:
                        {
                            // Example: with the default 5 seconds, if Visit runs once per frame at
                            // 60 fps, about 300 ticks pass before GetClubEnd is cross-faded
                            // instantly and END begins.
                            timeout -= Time.deltaTime;
                            if (timeout <= 0f)
                            {
                                animator.CrossFadeIfExist("GetClubEnd", 0f, 0);
                                state = FastAttackState.END;
                            }
                            break;
                        }
                        case FastAttackState.DONE:
                        {
                            animator.SetTrigger("comboHit");
                            state = FastAttackState.END;
                            break;
                        }
                        case FastAttackState.END:
                        {
                            // The node does not finish while layer 0 is still in a punch-tagged
                            // state.
                            if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
                            {
                                status = BTStatus.NODE_SUCCESS;
                                // Restores rotation mode from the entity's own config, not the
                                // weapon's.
                                mover.rotateAnimated = entity.config.GetBool("rotateAnimated", false);
                            }
                            break;
                        }
                    }

                    break;
                }
            }
        }

        public override void OnEvent(System.Object evdata)
        {
            // Animation events arrive as strings. Each case reacts to one event name, and every
            // event is then passed on to base.OnEvent.
            string func = (string)evdata;
            GameEntity localTarget = parent.storage["target"] as GameEntity;

            switch (func)
            {
                case "stoplook":
                {
                    // Ends ATTACK's rotation once lookAtTargetBeforePunch has also been cleared.
                    lookBeforeStop = false;
                    break;
                }

                case "puddle":
                {
                    Transform pos = entity.cachedTransform.AdvancedFind("ClabPlace");
                    if (pos != null)
                    {
                        // Places the puddle in front of the boss at weapon attack distance, with a
                        // random yaw. The integer Random.Range excludes its upper bound, so the
                        // turn is -10 to 9 degrees. With attack distance 3, the puddle lands 3
                        // units from the boss's position.
                        EntityFactory.CreateInWorld("AOEPuddleEntity", Quaternion.Euler(0, UnityEngine.Random.Range(-10, 10), 0) * entity.cachedTransform.forward * weaponManager.GetCurrent().GetAttackDistance() + entity.cachedTransform.position);
                    }

                    break;
                }

                case "rotate":
                {
                    if(localTarget != null)
                    {
                        // Passes the target's position as a Vector3 value taken at event time,
                        // with the fast rotation speed.
                        mover.SetRotateTarget(localTarget.transform.position, Mover.fastRotationSpeed);
                    }

                    break;
                }

                case "punch":
                {
                    // The first punch ends the before-punch look, so from then on ATTACK's
                    // rotation depends only on lookBeforeStop.
                    lookAtTargetBeforePunch = false;
                    if (localTarget != null)
                    {
                        // Unlike the movement direction, y is kept here. The hit point is one unit
                        // from the boss toward the target, and punchCount tells the weapon which
                        // punch of the combo this is.
                        Vector3 dv = localTarget.transform.position - entity.transform.position;
                        dv.Normalize();

                        weaponManager.GetCurrent().OnAnimationAttack(punchCount, entity.transform.position + dv, localTarget);
                        
                        // Incremented only when a target exists, so punches without a target do
                        // not advance the combo.
                        ++punchCount;
                    }

                    ComboMeleeWeapon comboMeleeWeapon = weaponManager.GetCurrent() as ComboMeleeWeapon;
                    // The check uses ==, so only the third counted punch picks the ending, and a
                    // fourth leaves state alone. With any weapon other than a ComboMeleeWeapon, no
                    // punch count leaves ATTACK.
                    if (comboMeleeWeapon != null && punchCount == 3)
                    {
                        // isLastPunchMiss is read after OnAnimationAttack has run for this punch.
                        state = comboMeleeWeapon.isLastPunchMiss ? FastAttackState.MISS : FastAttackState.DONE;
                    }

                    break;
                }

                case "FireTrailBegin":
                {
                    Transform fireTrailTransform = entity.cachedTransform.AdvancedFind(entity.config.GetString("fireTrailTransform", ""));
                    // Nothing happens unless the entity config names a child transform that
                    // carries a ParticleSystem.
                    if (fireTrailTransform != null)
                    {
                        ParticleSystem fireTrailParticles = fireTrailTransform.GetComponent<ParticleSystem>();
                        if (fireTrailParticles != null)
                        {
                            // Simulate with restart set resets the system and its children before
                            // Play, so each trail starts from the beginning.
                            fireTrailParticles.Simulate(0.0001f, true, true);
                            fireTrailParticles.Play(true);
                        }
                    }

                    break;
                }

                case "FireTrailEnd":
                {
                    Transform fireTrailTransform = entity.cachedTransform.AdvancedFind(entity.config.GetString("fireTrailTransform", ""));
                    if (fireTrailTransform != null)
                    {
                        ParticleSystem fireTrailParticles = fireTrailTransform.GetComponent<ParticleSystem>();
                        if (fireTrailParticles != null)
                        {
                            // Emission stops here until the next FireTrailBegin event restarts it.
                            fireTrailParticles.Stop();
                        }
                    }

                    break;
                }
            }

            // Runs after the local handling, so the base sees the event after punchCount and state
            // are updated.
            base.OnEvent(evdata);
        }

        public override void Stop()
        {
            // Restores the rotation mode as END does, so an interrupted combo does not leave
            // animated rotation switched off.
            mover.rotateAnimated = entity.config.GetBool("rotateAnimated", false);
            base.Stop();
        }
    }
}
