/*
 * Fires a salvo of rockets from the player character. Start loads a main weapon and an area weapon
 * and picks a random interval. Update accumulates frame time, and each time it passes the interval
 * it shoots once and rolls a new interval between minTimeStep and maxTimeStep. Each shot spawns
 * the main weapon's bullet at the transform named by rocket_place on the player's current
 * character and aims it at a found target or at a point ahead. After the last shot, Update returns
 * true.
 */
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.DamageSystem.Effects
{
    public class RocketSpellEffect : DamageEffect
    {
        private Weapon weapon;
        private Weapon anotherWeapon;

        private GameEntity gameEntity;
        private float timeStep;
        private int rocketCount;
        private int maxRocketCount;
        private float currentTimeout;

        public RocketSpellEffect(string name) : base(name)
        {
        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            gameEntity = effectProcessor.Entity;

            weapon = gameEntity.gameObject.LoadWeaponByName(
                GetString("weapon"), GetString("weaponPath"));

            anotherWeapon = gameEntity.gameObject.LoadWeaponByName(
                GetString("aoe_weapon"), GetString("aoe_weaponPath"));

            rocketCount = 0;
            currentTimeout = 0;
            maxRocketCount = GetInt("rocketCount");
            timeStep = Random.Range(GetFloat("minTimeStep"), GetFloat("maxTimeStep"));
            
            base.Start(effectProcessor);
        }

        private void Shoot()
        {
            Vector3 dir = gameEntity.cachedTransform.forward;
            // Flattening and normalizing keep the fallback aim point 10 units ahead on the
            // horizontal plane, whatever the entity's pitch.
            dir.y = 0;
            dir.Normalize();

            Transform place = GameController.instance.playerEntity.GetCurrentCharacter().transform.FindTransformByName(GetString("rocket_place"));

            if (place != null)
            {
                Bullet bullet = EntityFactory.Create(weapon.config.GetString("bulletName"), place.transform, true) as Bullet;

                if (bullet != null)
                {
                    // Ignoring collision with the firing entity keeps the rocket from hitting it
                    // at spawn.
                    Physics.IgnoreCollision(bullet.GetComponent<Collider>(), gameEntity.GetComponent<Collider>());

                    bullet.cachedTransform.rotation = Quaternion.LookRotation(gameEntity.cachedTransform.forward);

                    GameEntity target = SearchTarget();

                    if (target != null)
                    {
                        bullet.Shoot(gameEntity, target, weapon, anotherWeapon, weapon.config.GetFloat("bulletSpeed"), weapon.config.GetFloat("bulletTimeout"), false);
                    }
                    else
                        bullet.Shoot(gameEntity, gameEntity.cachedTransform.position + dir * 10, weapon, anotherWeapon, weapon.config.GetFloat("bulletSpeed"), weapon.config.GetFloat("bulletTimeout"), false);
                }
            }
        }

        public GameEntity SearchTarget()
        {
            // Search defaults are radius 20 and sector 0.5 around the entity's forward direction.
            var target = effectProcessor.gameObject.FindSpellTargetAdvanced(
                effectProcessor.Entity.cachedTransform.forward, GetFloat("searchRadius", 20f),
                GetFloat("sector", 0.5f));

            return target;
        }

        public override bool Update()
        {
            // The check is <=, so maxRocketCount 3 yields 4 shots (counts 0 through 3) before
            // Update returns true.
            if (rocketCount <= maxRocketCount)
            {
                currentTimeout += Time.deltaTime;

                if (currentTimeout > timeStep)
                {
                    currentTimeout = 0;
                    rocketCount++;

                    timeStep = Random.Range(GetFloat("minTimeStep"), GetFloat("maxTimeStep"));

                    Shoot();
                }

                return false;

            }

            return true;
        }
    }
}
