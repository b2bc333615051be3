/*
 * A ranged weapon whose animation attack launches a bullet already placed under the shooter, and
 * whose damage is either a single hit or a blast radius. Each launch also counts down a configured
 * wear counter and broadcasts the new value.
 */
using System;
using System.Collections;
using System.Text;
using SydaVio.Entities;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Enemies.Giant;
using SydaVio.Extensions;
using SydaVio.Helpers;

namespace SydaVio.Components.Weapons
{
    public class ShootingWeapon : Weapon
    {
        public ShootingWeapon(XmlSectionAccessor config, GameEntity entity) : base(config, entity)
        {

        }

        public ShootingWeapon(XmlSectionAccessor config, GameEntity entity, Hashtable data) : base(config, entity, data)
        {

        }

        public override bool OnAnimationAttack(int punchIndex = 0, UnityEngine.Vector3 targetPoint = default(UnityEngine.Vector3), GameEntity onlyForEntity = null, bool isImproved = false, bool showMiss = false)
        {
            base.OnAnimationAttack(punchIndex, targetPoint, null);

            CreateBullet(targetPoint);

            return true;
        }

        public virtual void CreateBullet(UnityEngine.Vector3 targetPoint)
        {
            // The aim is flattened to the ground plane: a target at (3,5,4) from the origin gives
            // (0.6, 0, 0.8).
            var direction = (targetPoint - sourceEntity.transform.position).normalized;
            direction.y = 0.0f;
            direction.Normalize();

            // The bullet is looked up by the config's bulletName in the shooter's hierarchy. If it
            // is missing or has no Bullet, nothing is launched and the counter is left as it is.
            var bulletTransform = sourceEntity.transform.FindTransformByName(config.GetString("bulletName"));
            if(bulletTransform != null)
            {
                var bullet = bulletTransform.gameObject.GetComponent<Bullet>();
                if(bullet != null)
                {
                    CheckLimit();

                    // Stops the bullet from colliding with its own shooter before it moves.
                    UnityEngine.Physics.IgnoreCollision(bullet.GetComponent<UnityEngine.Collider>(), sourceEntity.GetComponent<UnityEngine.Collider>());
                    // bulletSpeed and bulletTimeout come from config, and the point is passed on
                    // so the bullet can aim from it.
                    bullet.Shoot(sourceEntity, this, direction, config.GetFloat("bulletSpeed"), config.GetFloat("bulletTimeout"), targetPoint);
                }
            }
        }

        /// <summary>
        /// Acts only when data holds punch_count and possibleToBreakDown is true. The count drops
        /// by one but never below 0, and progress becomes count / punchLimit; for example, 10 with
        /// a limit of 20 gives 9 and 0.45. The change is then sent as EVENT_MECH_WEAPON_CHANGED
        /// under 'equipment'.
        /// </summary>
        protected void CheckLimit()
        {
            if(data != null)
            {
                if (config.GetBool("possibleToBreakDown", false) && data.ContainsKey("punch_count"))
                {
                    int count = int.Parse(data["punch_count"].ToString());
                    count--;

                    float chanceToBreakDown = config.GetFloat("punchLimit", 0) / 100.0f * 10.0f;
                    if (count < 0)
                    {
                        count = 0;
                    }

                    data["punch_count"] = count;
                    data["progress"] = count / config.GetFloat("punchLimit", 0);

                    Core.GlobalEvents.Execute(EVENT_MECH_WEAPON_CHANGED, name, data, "equipment");
                }
            }
        }

        /// <summary>
        /// Single-target hit: sends the first damage block, then plays the '_Hit' event on the
        /// shooter.
        /// </summary>
        public override void ApplyDamage(GameEntity targetEntity)
        {
            sourceEntity.GetComponent<DamageProcessor>().SendDamage(targetEntity, GetDamageBlock(0));
            sourceEntity.transform.AudioPostEvent(this.name + "_Hit");
        }

        /// <summary>
        /// Hits every attackable entity within explotion_radius (default 5) except the shooter,
        /// playing the hit sound once per entity. Without a DamageProcessor, nothing happens.
        /// </summary>
        public override void ApplyDamage(UnityEngine.Vector3 position)
        {
            var entities = RaycastHelper.GetEntitiesInRadius(position, config.GetFloat("explotion_radius", 5f));
            var damageProcessor = sourceEntity.GetComponent<DamageProcessor>();
            if (damageProcessor == null) return;

            for (int i = 0; i < entities.Length; i++)
            {
                if (sourceEntity.GUID == entities[i].GUID) continue;

                if (InteractionHelper.IsAttackable(entities[i], sourceEntity))
                {
                    damageProcessor.SendDamage(entities[i], GetDamageBlock(0));
                    sourceEntity.transform.AudioPostEvent(this.name + "_Hit");
                }
            }
        }
    }
}
