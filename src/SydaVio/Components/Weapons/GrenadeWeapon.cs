/*
 * A shooting weapon whose bullet is not spawned but found as a named child of the source entity.
 * CreateBullet locates the "bulletName" transform, stops it from colliding with the thrower, and
 * throws its Bullet toward the target point with the configured speed, arc offset and raycast
 * setting.
 */
using SydaVio.Extensions;
using System.Collections;
using UnityEngine;

namespace SydaVio.Components.Weapons {
    public class GrenadeWeapon : ShootingWeapon {
        public GrenadeWeapon(Helpers.XmlSectionAccessor config, GameEntity entity) : base(config, entity) { }
        public GrenadeWeapon(Helpers.XmlSectionAccessor config, GameEntity entity, Hashtable data) : base(config, entity, data) { }

        public override void CreateBullet(Vector3 targetPoint) {
            Vector3 dir = (targetPoint - sourceEntity.transform.position).normalized;
            dir.y = 0;
            dir.Normalize();
            var transform = sourceEntity.transform.FindTransformByName(config.GetString("bulletName", ""));
            if (transform != null) {
                var bullet = transform.gameObject.GetComponent<Bullet>();
                if (bullet != null) {
                    CheckLimit();
                    // Ignoring collisions between this pair keeps the thrown object from hitting
                    // its thrower at launch.
                    Physics.IgnoreCollision(bullet.GetComponent<Collider>(), sourceEntity.GetComponent<Collider>());
                    bullet.Shoot(sourceEntity, this, config.GetFloat("bulletSpeed", 0), config.GetFloat("trajectory_offset", 0), targetPoint, config.GetBool("useRaycast", true));
                }
            }
        }
    }
}
