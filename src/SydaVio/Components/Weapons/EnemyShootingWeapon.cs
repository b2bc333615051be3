/*
 * A shooting weapon for enemies whose attack animation spawns a bullet chosen by config.
 * OnAnimationAttack reads "bullet_type": "grenade" passes the target point to the CreateBullet
 * overload that takes a point, and any other value passes the entity to the entity overload.
 * CreateBullet spawns the "bulletName" entity at the "bullet_place" child transform, or at the
 * world origin if that child is not found, and fires its EnemyBullet at the entity. Damage goes
 * out through the source's DamageProcessor.
 */
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using System.Collections;
using UnityEngine;

namespace SydaVio.Components.Weapons {
    public class EnemyShootingWeapon : ShootingWeapon {
        public EnemyShootingWeapon(Helpers.XmlSectionAccessor config, GameEntity entity) : base(config, entity) {}
        public EnemyShootingWeapon(Helpers.XmlSectionAccessor config, GameEntity entity, Hashtable data) : base(config, entity, data) {}

        public override bool OnAnimationAttack(int punchIndex = 0, Vector3 targetPoint = default(Vector3), GameEntity onlyForEntity = null, bool isImproved = false, bool showMiss = false) {
            switch (config.GetString("bullet_type", "bullet")) {
                case "grenade":
                    CreateBullet(targetPoint);
                    break;
                default:
                    CreateBullet(onlyForEntity);
                    break;
            }

            // This returns true whether or not a bullet was actually created.
            return true;
        }

        public virtual void CreateBullet(GameEntity onlyForEntity) {
            var point = sourceEntity.transform.FindTransformByName(config.GetString("bullet_place", "BOOM"));
            var entityName = config.GetString("bulletName", "");
            var bulletEnt = EntityFactory.Create(entityName, point != null ? point.position : Vector3.zero, true);
            // A failed spawn, or an entity without an EnemyBullet component, skips the shot
            // without error.
            if (bulletEnt != null) {
                var bullet = bulletEnt.GetComponent<EnemyBullet>();
                if (bullet != null) {
                    bullet.Shoot(sourceEntity, onlyForEntity, this, config.GetFloat("bulletSpeed", 0f), config.GetFloat("bulletTimeout", 0f));
                }               
            }
        }

        public override void ApplyDamage(GameEntity targetEntity) {
            sourceEntity.GetComponent<DamageProcessor>().SendDamage(targetEntity, GetDamageBlock(), null);
        }
    }
}
