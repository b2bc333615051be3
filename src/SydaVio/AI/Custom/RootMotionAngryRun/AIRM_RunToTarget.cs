/*
 * Runs the charge toward the target during an angry run. The first visit notifies components
 * through OnStartAngryRun, halts the mover, clears the shared "needstop" flag, starts the run
 * animation and loads the push weapon. Later visits steer at the target until it is within the
 * lock distance or a time limit passes. The time-limit path sets "needstop", which
 * AIRM_RunToVector reads from the same parent storage and uses to go straight to its stop phase.
 * Animation events shake the camera on heavy steps, and Collision applies the push weapon's first
 * damage block to attackable entities it receives.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Entities.Camera;
using SydaVio.Main.Interfaces;
using SydaVio.Components.Weapons;
using SydaVio.Helpers;
using SydaVio.DamageSystem.Components;

namespace SydaVio.AI.Custom.RootMotionAngryRun
{
    public class AIRM_RunToTarget : BTNode
    {
        IMover mover;
        Animator animator;

        float timeout;
        float turnAmount;

        Weapon pushWeapon;

        public AIRM_RunToTarget(GameEntity entity) : base(entity)
        {
            mover = entity.GetComponent<IMover>();
            animator = entity.GetComponent<Animator>();
        }

        public override void Visit()
        {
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
                        // DontRequireReceiver keeps this from logging an error when no component
                        // handles the message.
                        entity.SendMessage("OnStartAngryRun", SendMessageOptions.DontRequireReceiver);
                        mover.Stop();
                        // Written here because AIRM_RunToVector unboxes this key as a bool.
                        parent.storage["needstop"] = false;
                        timeout = 0;
                        turnAmount = 0;

                        animator.CrossFadeIfExist(GetConfigString("animationRun"), 0.3f);
                        pushWeapon = entity.gameObject.LoadWeaponByName(GetConfigString("pushWeapon"), entity.config.GetString("weaponBank"));
                        break;
                    }

                case BTStatus.NODE_RUNNING:
                    {
                        var distance = entity.GetEffectiveDistance(target.gameObject);

                        if(distance < GetConfigFloat("angryLockTargetDistance"))
                        {
                            status = BTStatus.NODE_SUCCESS;
                        }
                        else
                        {
                            mover.SetRotateTarget(target.transform);
                            timeout += Time.deltaTime;

                            // E.g. with the default of 10, the run gives up after about 10 s of
                            // accumulated frame time.
                            if (timeout > GetConfigFloat("timeout", 10))
                            {
                                parent.storage["needstop"] = true;
                                status = BTStatus.NODE_SUCCESS;
                            }
                        }

                        break;
                    }
            }
        }

        public override void Stop()
        {
            base.Stop();
        }

        private void Collision(string s, object[] objects)
        {
            // Expects the collided object as the first argument; other values are ignored.
            GameObject otherObject = objects[0] as GameObject;

            if (otherObject != null)
            {
                GameEntity otherEntity = otherObject.GetGameEntity();

                if (otherEntity != null)
                {
                    if (InteractionHelper.IsAttackable(otherEntity, entity))
                    {
                        entity.GetComponent<DamageProcessor>().SendDamage(otherEntity, pushWeapon.GetDamageBlock(0));
                    }
                }
            }
        }

        public override void OnEvent(object data)
        {
            base.OnEvent(data);

            // Shakes only while the entity is visible, so off-screen charges do not jolt the
            // camera.
            if ((string)data == "shakestep" && entity.IsVisible())
            {
                CameraEntity.current.Shake();
            }
        }
    }
}
