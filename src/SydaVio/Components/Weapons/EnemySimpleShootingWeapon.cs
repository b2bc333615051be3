/*
 * This follows the same spawn path as EnemyShootingWeapon.CreateBullet, but the spawned entity
 * must carry an EnemySimpleBullet component, which receives the shot at the given entity with the
 * configured speed and timeout.
 */
using SydaVio.Extensions;
using System.Collections;
using UnityEngine;

namespace SydaVio.Components.Weapons {
    public class EnemySimpleShootingWeapon : EnemyShootingWeapon {    
        public EnemySimpleShootingWeapon(Helpers.XmlSectionAccessor config, GameEntity entity) : base(config, entity) {}
        public EnemySimpleShootingWeapon(Helpers.XmlSectionAccessor config, GameEntity entity, Hashtable data) : base(config, entity, data) {}

        public override void CreateBullet(GameEntity onlyForEntity) {
            var point = sourceEntity.transform.FindTransformByName(config.GetString("bullet_place", "BOOM"));
            string entityName = config.GetString("bulletName", "");
            var bulletEnt = EntityFactory.Create(entityName, point != null ? point.position : Vector3.zero, true);
            if (bulletEnt != null) {
                EnemySimpleBullet bullet = bulletEnt.GetComponent<EnemySimpleBullet>();
                // If the spawned entity lacks EnemySimpleBullet, nothing is fired and the spawned
                // entity is left in place.
                if (bullet != null) {
                    bullet.Shoot(sourceEntity, onlyForEntity, this, config.GetFloat("bulletSpeed", 0f), config.GetFloat("bulletTimeout", 0f));
                }                
            }
        }
    }
}
