/*
 * Fires a fan of enemy bullets across a horizontal sector centred on the target. CreateBullet
 * turns the flat direction toward the target by "veerSectror" degrees, then sweeps back by
 * "veerAngleStep" for each bullet. Each step spawns one EnemyBullet and shoots it with the
 * direction overload. When "isNeedDirectShoot" is set, one more bullet is fired straight at the
 * target entity.
 */
using SydaVio.Extensions;
using System.Collections;
using UnityEngine;

namespace SydaVio.Components.Weapons {
    public class EnemyVeerShootingWeapon : EnemyShootingWeapon {
        public EnemyVeerShootingWeapon(Helpers.XmlSectionAccessor config, GameEntity entity) : base(config, entity) {}
        public EnemyVeerShootingWeapon(Helpers.XmlSectionAccessor config, GameEntity entity, Hashtable data) : base(config, entity, data) {}

        public override void CreateBullet(GameEntity targetPoint) {
            var mainEnemyPoint = targetPoint.cachedTransform.position - sourceEntity.transform.position;
            mainEnemyPoint.y = 0;
            mainEnemyPoint.Normalize();
            float centerVeerAngle = config.GetFloat("veerSectror", 0f);
            Vector3 directionForVeer = Quaternion.Euler(0f, centerVeerAngle, 0f) * mainEnemyPoint;
            // The count spans twice the sector, truncated: a sector of 30 and a step of 10 give
            // 60/10 = 6 bullets at 30, 20, 10, 0, -10 and -20 degrees, so the -30 edge is not
            // reached.
            int bulletsCount = (int)((config.GetFloat("veerSectror", 0f) * 2) / config.GetFloat("veerAngleStep", 0f));

            for (int i = 0; i < bulletsCount; i++) {
                EnemyBullet bullet = null;
                // If the muzzle transform is not found, the bullet starts at the world origin.
                var point = sourceEntity.transform.AdvancedFind(config.GetString("bullet_place", "BOOM"));

                string entityName = config.GetString("bulletName", "");
                var bulletEnt = EntityFactory.Create(entityName, point != null ? point.position : Vector3.zero, true);

                if (bulletEnt != null) {
                    bullet = bulletEnt.GetComponent<EnemyBullet>();
                }

                if (bullet != null) {
                    bullet.Shoot(sourceEntity, this, directionForVeer, config.GetFloat("bulletSpeed", 0f), config.GetFloat("bulletTimeout", 0f), default(Vector3), false);
                }

                // for next bullets
                centerVeerAngle -= config.GetFloat("veerAngleStep", 0f);
                directionForVeer = Quaternion.Euler(0f, centerVeerAngle, 0f) * mainEnemyPoint;
            }

            if (config.GetBool("isNeedDirectShoot", false)) {
                EnemyBullet bullet = null;
                var point = sourceEntity.transform.AdvancedFind(config.GetString("bullet_place", "BOOM"));

                string entityName = config.GetString("bulletName", "");
                var bulletEnt = EntityFactory.Create(entityName, point != null ? point.position : Vector3.zero, true);
                if (bulletEnt != null) {
                    bullet = bulletEnt.GetComponent<EnemyBullet>();
                }

                if (bullet != null) {
                    bullet.Shoot(sourceEntity, targetPoint, this, config.GetFloat("bulletSpeed", 0f), config.GetFloat("bulletTimeout", 0f), false);
                }
            }
        }
    }
}
