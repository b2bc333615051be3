/*
 * Drives one molotov throw as a behaviour-tree node. On its first visit it halts movement, shows a
 * pooled ground projector sized to the weapon's blast radius over the target, records the target's
 * position, raises the configured global event with this entity as sender and starts the weapon
 * attack. Later visits wait for an animator state tagged "punch" to begin and then end, release
 * the projector and succeed. Animation events reach OnEvent, which spawns the bullet on
 * "create_bullet" and applies damage at the recorded position on "punch". Stop returns pooled
 * objects and crossfades back to "Move".
 */
using UnityEngine;
using SydaVio.Main.Interfaces;
using SydaVio.Components.Weapons;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.BTrees;
using SydaVio.Entities.Camera;

namespace SydaVio.AI.Custom.RetkinMace
{
    public class AIRM_MolotovAttack : BTNode
    {
        Animator animator;
        WeaponManager weaponManager;
        /// <summary>
        /// Pooled projector instance, non-null only between the first visit and its release in
        /// Visit or Stop; both null it after releasing, so it is not released twice.
        /// </summary>
        GameObject damageRadiusGameobject;

        /// <summary>
        /// Set once the animator reaches a "punch"-tagged state; completion is only checked after
        /// this, so frames before the attack animation starts are not taken as finished.
        /// </summary>
        bool isAnimationStarted;

        /// <summary>
        /// Target position captured when the throw starts; the "punch" event damages here rather
        /// than at the target's later position, matching where the projector was shown.
        /// </summary>
        Vector3 attackPosition;

        public AIRM_MolotovAttack(GameEntity entity) : base(entity)
        {
            animator = entity.GetComponent<Animator>();
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void Visit()
        {
            if (!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                Stop();
                return;
            }

            var target = parent.storage["target"] as GameEntity;

            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                Stop();
                return;
            }

            if (status == BTStatus.NODE_READY)
            {
                status = BTStatus.NODE_RUNNING;
                isAnimationStarted = false;

                entity.GetComponent<IMover>().Stop();
                damageRadiusGameobject = GameController.instance.pooler.Fetch("projector_distance", true);
                // Projector size is the weapon's blast radius plus a 2-unit margin; e.g. a radius
                // of 3 gives orthographicSize 5.
                damageRadiusGameobject.GetComponent<Projector>().orthographicSize = weaponManager.GetCurrent().config.GetFloat("explotion_radius") + 2;
                damageRadiusGameobject.transform.parent = CameraEntity.current.cachedTransform.parent;
                damageRadiusGameobject.transform.position = target.cachedTransform.position + Vector3.up * 2;
                // A 90-degree pitch turns the projector to face straight down onto the ground.
                damageRadiusGameobject.transform.rotation = Quaternion.Euler(90, 0, 0);
                damageRadiusGameobject.SetActive(true);

                attackPosition = target.cachedTransform.position;

                // AIRM_MolotovAttackSequence listeners on this event name reset their reload
                // cool-down unless the sender is their own entity.
                GlobalEvents.Execute(GetConfigString("event_name"), new object[] { entity });

                weaponManager.GetCurrent().Attack();
            }
            else if (status == BTStatus.NODE_RUNNING)
            {
                if (!isAnimationStarted)
                {
                    isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
                }

                if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
                {
                    if(damageRadiusGameobject != null)
                    {
                        GameController.instance.pooler.Release(damageRadiusGameobject);
                        damageRadiusGameobject = null;
                    }
                    status = BTStatus.NODE_SUCCESS;
                }
            }
        }

        public override void OnEvent(object evdata)
        {
            string et = (string)evdata;

            if(et == "create_bullet")
            {
                var point = entity.cachedTransform.FindTransformByName(weaponManager.GetCurrent().config.GetString("bullet_place", "BOOM"));
                EntityFactory.Create(weaponManager.GetCurrent().config.GetString("bulletName"), point, true);
            }
            if(et == "punch")
            {
                var target = parent.storage["target"] as GameEntity;

                if(target != null)
                {
                    // Aims one unit below the captured position.
                    weaponManager.GetCurrent().OnAnimationAttack(0, attackPosition + Vector3.down,target);
                }

                entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
            }

            base.OnEvent(evdata);
        }

        public override bool CanInterrupt()
        {
            return GetConfigBool("canInterapt");
        }

        public override void Stop()
        {
            base.Stop();

            if(damageRadiusGameobject != null)
            {
                GameController.instance.pooler.Release(damageRadiusGameobject);
                damageRadiusGameobject = null;
            }

            var point = entity.cachedTransform.FindTransformByName(weaponManager.GetCurrent().config.GetString("bullet_place", "BOOM"));

            if (point != null)
            {
                GameController.instance.pooler.Release(point.gameObject);
            }

            animator.CrossFadeIfExist("Move",0);
        }
    }
}
