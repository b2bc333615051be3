/*
 * Ends an angry run through a small state machine held in currentAction. While running it watches
 * the target and either switches to a punch when close, or to a stop when the target is too far,
 * not attackable or behind the entity, or when the shared "needstop" flag is set. Both the punch
 * and the stop lead to Exit, which waits for an animator state tagged "angry_run" to appear and
 * then leave before succeeding. An overall timer across all phases also forces success, and the
 * "punch" animation event deals the weapon hit toward the target.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Entities.Camera;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem.Components;
using SydaVio.Helpers;

namespace SydaVio.AI.Custom.RootMotionAngryRun
{
    public class AIRM_RunToVector : BTNode
    {
        Vector3 targetVector;
        WeaponManager weaponManager;
        DamageProcessor damageProcessor;
        Animator animator;

        /// <summary>
        /// Total time spent in the running status across every phase, counted in frame time.
        /// </summary>
        float timeout;
        /// <summary>
        /// Time spent in the Stop phase only, compared against stunTime.
        /// </summary>
        float stunTimeout;
        float turnAmount;

        enum Action
        {
            Running,
            Attack,
            Stop,
            Exit
        }

        Action currentAction;
        /// <summary>
        /// Shared by the Attack, Stop and Exit phases; each phase that hands over to Exit resets it
        /// so Exit starts its detection afresh.
        /// </summary>
        bool isAnimationStarted;

        bool deattach;

        Weapon pushWeapon;

        public AIRM_RunToVector(GameEntity entity) : base(entity)
        {
            this.weaponManager = entity.GetComponent<WeaponManager>();
            this.animator = entity.GetComponent<Animator>();
            this.damageProcessor = entity.GetComponent<DamageProcessor>();
        }

        public override void Visit()
        {
            // Read on every visit, so a target cleared from storage mid-run fails the node at
            // once.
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
                        timeout = 0;
                        stunTimeout = 0;
                        turnAmount = 0;
                        isAnimationStarted = false;
                        deattach = false;
                        currentAction = Action.Running;

                        pushWeapon = entity.gameObject.LoadWeaponByName(GetConfigString("pushWeapon"), entity.config.GetString("weaponBank"));

                        break;
                    }

                case BTStatus.NODE_RUNNING:
                    {
                        switch(currentAction)
                        {
                            case Action.Running:

                                var distance = entity.GetEffectiveDistance(target.gameObject);
                                // A 20% margin over the lock distance; e.g. a lock distance of 5
                                // stops the run once the target is beyond 6.
                                var needStop = (distance > GetConfigFloat("angryLockTargetDistance") * 1.2f);

                                needStop = needStop || !InteractionHelper.IsAttackable(target, entity);

                                // Both directions are flattened to the ground plane so height
                                // differences do not affect the facing test.
                                var dir = entity.transform.forward;
                                dir.y = 0;

                                var targetDir = target.transform.position - entity.transform.position;
                                targetDir.y = 0;
                                targetDir.Normalize();

                                // A negative dot product means the target lies more than 90
                                // degrees off the entity's facing, so it has been passed.
                                needStop = needStop || Vector3.Dot(dir, targetDir) < 0;

                                // The cast requires "needstop" to already hold a bool, which
                                // AIRM_RunToTarget writes on its first visit.
                                if (needStop || (bool)parent.storage["needstop"])
                                {
                                    currentAction = Action.Stop;
                                }
                                else if(distance < GetConfigFloat("angryDistancePunch"))
                                {
                                    currentAction = Action.Attack;
                                }

                                break;

                            case Action.Attack:

                                var punchAnimationName = GetConfigString("punchAnimation");

                                if (!isAnimationStarted)
                                {
                                    isAnimationStarted = true;
                                    animator.CrossFadeIfExist(punchAnimationName, 0.3f);
                                }

                                // Leaves for Exit once the current state on layer 0 no longer has
                                // the punch animation's name.
                                if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsName(punchAnimationName))
                                {
                                    isAnimationStarted = false;
                                    currentAction = Action.Exit;
                                }

                                break;

                            case Action.Stop:

                                var attackStopAnimation = GetConfigString("runStopAnimation");

                                if (!isAnimationStarted)
                                {
                                    isAnimationStarted = true;
                                    // The trigger is set once; the stun timer runs from here
                                    // whether or not the animator has reacted yet.
                                    animator.SetTrigger("angry_run_end");
                                }

                                stunTimeout += Time.deltaTime;

                                // E.g. with the default stunTime of 5, the stop phase lasts 5 s
                                // before the stun-stop animation starts.
                                if(stunTimeout >= GetConfigFloat("stunTime", 5))
                                {
                                    animator.CrossFadeIfExist(GetConfigString("stunStopAnimation"), 0.3f);
                                    isAnimationStarted = false;
                                    currentAction = Action.Exit;
                                }

                                break;

                            case Action.Exit:

                                if (!isAnimationStarted)
                                {
                                    isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("angry_run");
                                }

                                if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.3f && !deattach)
                                {
                                    deattach = true;
                                }

                                // Succeeds on the first visit after the tagged state was seen and
                                // then left; if it never appears, only the overall timeout ends
                                // the node.
                                if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("angry_run"))
                                {
                                    status = BTStatus.NODE_SUCCESS;
                                }

                                break;
                        }

                        timeout += Time.deltaTime;

                        // Checked after the phase step, so with its default limit of 10 s this
                        // success can cut short any phase.
                        if (timeout > GetConfigFloat("timeout", 10))
                        {
                            status = BTStatus.NODE_SUCCESS;
                        }

                        break;
                    }
            }
        }

        public override void OnEvent(object data)
        {
            base.OnEvent(data);

            if ((string)data == "shakestep" && entity.IsVisible())
            {
                CameraEntity.current.Shake();
            }

            if ((string)data == "punch")
            {
                var target = parent.storage["target"] as GameEntity;

                if(target != null)
                {
                    // Aims at the target's mid-height; the hit point lies one unit from the entity
                    // along this direction.
                    var direction = target.transform.position + new Vector3(0, target.height / 2, 0) - entity.transform.position;
                    direction.Normalize();

                    // An AoE weapon gets a null target; otherwise the stored target is passed.
                    weaponManager.GetCurrent().OnAnimationAttack(0, entity.cachedTransform.position + direction, weaponManager.GetCurrent().config.GetBool("isAoe") == true ? null : target, false);
                }
            }
        }
    }
}
