/*
 * An enemy projectile that travels flat across the terrain in a fixed horizontal direction. Either
 * Shoot overload resets the bullet's flight state, reparents it under the main camera's parent and
 * aims it with the y component removed. Unless the shot is a redirect, Shoot also attaches the
 * weapon's configured effects. MoveToTarget then advances the bullet by speed times frame time on
 * each call and eases its height toward the terrain height plus half the shooter's height.
 */
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Main.Services;
using UnityEngine;

namespace SydaVio.Components.Weapons {
    public class EnemyBullet : Bullet {

        public override void Shoot(GameEntity sourceEntity, GameEntity target, Weapon weapon, float speed, float timeout, bool redirect = false) {
            startPosition = GetPosition();
            ClearParticles();
            cachedTransform.parent = Entities.Camera.CameraEntity.mainCamera.transform.parent;

            this.target = null;
            this.speed = speed;
            // This aims at the target's mid-height, but y is zeroed next, so only the horizontal
            // bearing survives; a target 3 units east and 5 units above gives a direction of
            // (1,0,0).
            direction = target.cachedTransform.position + new Vector3(0, target.height / 2, 0) - cachedTransform.position;
            direction.y = 0;
            direction.Normalize();
            this.sourceEntity = sourceEntity;
            this.weapon = weapon;
            this.timeout = timeout;
            this.isStarted = true;
            this.target = target;
            this.isCollided = false;
            contactTerrain = false;
            InitLayers();

            cachedTransform.LookAt(direction);

            if (!redirect) {
                effects = weapon.config.GetStringArray("fx_effects");
                fxBank = sourceEntity.config.GetString("fxBank", "");
                // In this overload the shoot sound plays only for a non-redirect shot, while the
                // direction overload plays it every time.
                transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");

                if (effects.Length > 0) {
                    GameController.Service<FXService>().AttachEffects(gameObject, fxBank, effects);
                }
            }
        }

        public override void Shoot(GameEntity sourceEntity, Weapon weapon, Vector3 direction, float speed, float timeout, Vector3 targetPoint = default(Vector3), bool redirect = false) {
            startPosition = GetPosition();
            ClearParticles();
            cachedTransform.parent = Entities.Camera.CameraEntity.mainCamera.transform.parent;

            this.target = null;
            this.speed = speed;
            this.direction = direction;
            this.direction.y = 0;
            this.direction.Normalize();
            this.sourceEntity = sourceEntity;
            this.weapon = weapon;
            this.timeout = timeout;
            this.isStarted = true;
            this.isCollided = false;
            contactTerrain = false;
            InitLayers();

            cachedTransform.LookAt(this.direction);
            transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");

            if (!redirect) {
                effects = weapon.config.GetStringArray("fx_effects");
                fxBank = sourceEntity.config.GetString("fxBank", "");
                if (effects.Length > 0) {
                    GameController.Service<FXService>().AttachEffects(gameObject, fxBank, effects);
                }
            }
        }

        public override void MoveToTarget() {
            cachedTransform.rotation = Quaternion.LookRotation(direction);

            // This holds the next horizontal position; the Vector2's y component carries the world
            // z.
            Vector2 targetPosition = new Vector2(
                cachedTransform.position.x + direction.x * speed * Time.deltaTime,
                cachedTransform.position.z + direction.z * speed * Time.deltaTime);
            // Height follows the terrain under the next position plus half the shooter's height,
            // approached with a lerp factor of 4 times frame time so the bullet eases over slopes
            // instead of snapping.
            var yPos = GameController.instance.worldFacade.GetHeight(targetPosition.x, targetPosition.y) + (sourceEntity.height / 2);
            float lerpYPos = Mathf.Lerp(cachedTransform.position.y, yPos, Time.deltaTime * 4f);
            cachedTransform.position = new Vector3(targetPosition.x, lerpYPos, targetPosition.y);
        }
    }
}
