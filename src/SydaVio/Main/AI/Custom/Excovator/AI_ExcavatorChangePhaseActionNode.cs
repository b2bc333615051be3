/*
 * Excavator special phase. On the ready visit it starts the prepare animation and reads the
 * "place" entries and the current weapon. After prepare, for "timeout" seconds, it fires a shot
 * every random interval between "minSpep" and "maxStep". Each shot runs as a coroutine on
 * GameController: it picks a side entry, marks a landing point with a pooled projector, fires
 * after one second and releases the marker two seconds later. Stop plays "Exit" and stores false
 * under "first" in the parent's storage. A "big_punch" event deals damage with the "push_weapon"
 * weapon.
 */
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Helpers;
using System.Collections;
using UnityEngine;

namespace SydaVio.Main.AI.Custom.Excovator
{
    /// <summary>
    /// Change phase action for excovator. Config params: timeout - float, optional.
    /// canInterapt - bool, optional;
    /// </summary>
    public class AI_ExcavatorChangePhaseActionNode : BTNode
    {
        protected Animator animator;

        /// <summary>
        /// Current weapon captured on the ready visit. Running coroutines keep using it.
        /// </summary>
        protected Weapon weapon;

        float timeout;

        /// <summary>
        /// stepShooting is the current random interval, and stepTimeout counts up from the last
        /// shot. With "minSpep" 0.5 and "maxStep" 1.5, each gap is some value between them.
        /// </summary>
        float stepShooting;
        float stepTimeout;

        public AI_ExcavatorChangePhaseActionNode(GameEntity entity)
            : base(entity)
        {
            animator = entity.GetComponent<Animator>();
        }

        public override void Visit()
        {
            if (!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            GameEntity target = parent.storage["target"] as GameEntity;

            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            if (!InteractionHelper.IsAttackable(target, null))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                    status = BTStatus.NODE_RUNNING;
                    // Starting at 0 means the first shot waits one full interval after the prepare
                    // animation.
                    stepTimeout = 0;
                    stepShooting = UnityEngine.Random.Range(GetConfigFloat("minSpep", 0), GetConfigFloat("maxStep", 0));
                    timeout = GetConfigFloat("timeout", 0);

                    animator.CrossFadeIfExist("Excavator_Special_Prepare", 0.25f, 0);

                    sides = GetConfigStringArray("place");

                    weapon = entity.GetComponent<WeaponManager>().GetCurrent();

                    break;

                case BTStatus.NODE_RUNNING:

                    if (animator.GetCurrentAnimatorStateInfo(0).IsTag("prepare"))
                        return;

                    timeout -= Time.deltaTime;

                    stepTimeout += Time.deltaTime;

                    // After the time runs out, no new shots start. Coroutines already running on
                    // GameController still finish, even after this node stops.
                    if (timeout <= 0)
                        status = BTStatus.NODE_SUCCESS;
                    else
                    {
                        if (stepTimeout > stepShooting)
                        {
                            stepShooting = UnityEngine.Random.Range(GetConfigFloat("minSpep", 0), GetConfigFloat("maxStep", 0));
                            stepTimeout = 0;
                            GameController.instance.StartCoroutine(Shoot(target));
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Each "place" entry is read as comma-separated values. The first is forward, backward,
        /// left or right, and the second is the name of the transform the bullet spawns from.
        /// </summary>
        string[] sides = null;

        public IEnumerator Shoot(GameEntity target)
        {
            Vector3 basicDirection = Vector3.zero;

            Vector3 direction = target.cachedTransform.position - entity.cachedTransform.position;

            direction.y = 0;
            direction.Normalize();

            int index = UnityEngine.Random.Range(0, sides.Length);

            string[] vals = sides[index].Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

            // Any other first value leaves basicDirection at zero.
            switch (vals[0])
            {
                case "forward":
                    basicDirection = entity.cachedTransform.forward;
                    break;

                case "backward":
                    basicDirection = -entity.cachedTransform.forward;
                    break;

                case "left":
                    basicDirection = -entity.cachedTransform.right;
                    break;

                case "right":
                    basicDirection = entity.cachedTransform.right;
                    break;
            }

            Vector3 attackPosition = entity.cachedTransform.position;

            // A positive dot product means the target lies in the half-plane of the chosen side.
            float dotValue = Vector3.Dot(basicDirection, direction);
            float distance = entity.GetSimpleDistance(target.gameObject);

            // Aims at the target only when it is nearer than "maxRadius", the "chance" roll passes
            // and it lies on that side. Otherwise the shot lands at a random point on that side.
            if (distance < GetConfigFloat("maxRadius", 0) && MathfHelper.Chance(GetConfigFloat("chance", 50)) && dotValue > 0)
            {
                attackPosition = target.cachedTransform.position;
            }
            else
            {
                float radius = UnityEngine.Random.Range(GetConfigFloat("minRadius", 0), GetConfigFloat("maxRadius", 0));
                // Integer overload, so the angle is a whole degree from -90 to 89.
                float angle = UnityEngine.Random.Range(-90, 90);

                Vector3 offset = Quaternion.Euler(0, angle, 0) * (basicDirection * radius);
                offset.y = 0;

                attackPosition = attackPosition + offset;
                // The random point is dropped to the world height at its x and z. The direct
                // branch keeps the target's own height.
                attackPosition.y = GameController.instance.worldFacade.GetHeight(attackPosition.x, attackPosition.z);
            }

            GameObject damageRadiusGameobject;
            damageRadiusGameobject = GameController.instance.pooler.Fetch("projector_distance", true);
            damageRadiusGameobject.GetComponent<Projector>().orthographicSize = weapon.config.GetFloat("explotion_radius", 0);
            damageRadiusGameobject.transform.parent = CameraEntity.current.cachedTransform.parent;
            damageRadiusGameobject.transform.position = attackPosition;
            damageRadiusGameobject.transform.rotation = Quaternion.Euler(90, 0, 0);
            damageRadiusGameobject.SetActive(true);

            // The marker gives one second of warning before the shot.
            yield return new WaitForSeconds(1);

            Transform position = entity.cachedTransform.FindTransformByName(vals[1]);

            EntityFactory.Create(weapon.config.GetString("bulletName", ""), position, true);

            // The attack point is one unit below the marked spot.
            weapon.OnAnimationAttack(0, attackPosition + Vector3.down, target, false);

            entity.transform.AudioPostEvent(entity.name + "_Punch_" + weapon.Name + "_0_Action");

            yield return new WaitForSeconds(2);

            GameController.instance.pooler.Release(damageRadiusGameobject);
        }

        public override bool CanInterrupt()
        {
            return GetConfigBool("canInterapt", false);
        }

        public override void Stop()
        {
            base.Stop();

            animator.CrossFadeIfExist("Exit", 0.1f, 0);

            // Whether or not "first" already exists, it ends up false after the phase stops.
            if (parent.storage.ContainsKey("first"))
            {
                parent.storage["first"] = false;
            }
            else
            {
                parent.storage.Add("first", false);
            }
        }

        public override void OnEvent(object data)
        {
            base.OnEvent(data);

            if (data as string == "big_punch")
            {
                // The push weapon is loaded by name on every "big_punch" event.
                Weapon weapon = entity.gameObject.LoadWeaponByName(GetConfigString("push_weapon", null));

                entity.transform.AudioPostEvent(entity.name + "_Punch_" + weapon.Name + "_0_Action");
                Main.Helpers.DamageSenderHelper.SendDamageWeapon(entity, 0, weapon, null, null);
            }
        }
    }
}
