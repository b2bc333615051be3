/*
 * A turret salvo against its priority enemy. While the enemy stays attackable and within range,
 * Update fires at random intervals until the shot count is used up and then returns true; losing
 * the target ends it at once. Each shot aims at a point scattered around the enemy and dropped to
 * the world height. It spawns the aoe weapon's bullet at a randomly chosen attack_place transform
 * and shows a ground marker at the aim point for two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Helpers;
using UnityEngine;
namespace SydaVio.DamageSystem.Effects.turret
{
    public class TurretRocketAttack : DamageEffect
    {
        private GameEntity sourceEntity;
        private Weapon weapon;
        private float timeStep;
        private int rocketCount;
        private int maxRocketCount;
        private float currentTimeout;
        private string[] places;

        private bool isEnd;

        public TurretRocketAttack(string name) : base(name)
        {

        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            this.sourceEntity = effectProcessor.Entity;

            places = GetStringArray("attack_place");

            weapon = sourceEntity.gameObject.LoadWeaponByName(
                GetString("aoe_weapon"), GetString("aoe_weaponPath"));

            rocketCount = 0;
            currentTimeout = 0;
            maxRocketCount = GetInt("rocketCount");
            timeStep = Random.Range(GetFloat("minTimeStep"), GetFloat("maxTimeStep"));
            timeout = 0;

            base.Start(effectProcessor);
        }

        private void Shoot()
        {
            Vector3 pos = Vector3.zero;
            GameEntity ent = sourceEntity.GetPriorityEnemy();

            isEnd = false;

            // Random.Range with ints excludes the maximum, so each horizontal offset is -1 or 0
            // and the scale is 0, 1 or 2. The point therefore moves at most 2 units back along x
            // and z; for example, offset (-1,0,-1) times 2 gives (-2,0,-2).
            Vector3 v = ent.cachedTransform.position + new Vector3(
                 Random.Range(-1, 1), 0, Random.Range(-1, 1)) * Random.Range(0, 3);

            pos = new Vector3(v.x, GameController.instance.worldFacade.GetHeight(v.x, v.z), v.z);

            Transform place = sourceEntity.cachedTransform.AdvancedFind(places[Random.Range(0, places.Length)]);

            if (place != null)
            {
                Bullet bullet = EntityFactory.Create(weapon.config.GetString("bulletName"), place.transform, true) as Bullet;

                if (bullet != null)
                {
                    Physics.IgnoreCollision(bullet.GetComponent<Collider>(), sourceEntity.GetComponent<Collider>());

                    // The marker coroutine runs on GameController.instance, so it finishes and
                    // releases the pooled object on its own schedule.
                    GameController.instance.StartCoroutine(this.ShowTarget(pos));

                    bullet.cachedTransform.rotation = Quaternion.LookRotation(place.forward);

                    if (pos.sqrMagnitude > 0)
                    {
                        bullet.Shoot(sourceEntity, pos, weapon, weapon, weapon.config.GetFloat("bulletSpeed"), weapon.config.GetFloat("bulletTimeout"), false);
                    }
                }
            }
        }


        public override bool Update()
        {
            GameEntity target = sourceEntity.GetPriorityEnemy();

            // Any of these ends the effect by returning true: no target, a target that is not
            // attackable, or one farther than distance (default 50).
            if (sourceEntity == null || target == null ||
                !InteractionHelper.IsAttackable(target, sourceEntity) ||
                sourceEntity.GetSimpleDistance(target.gameObject) > GetFloat("distance", 50f))
            {
                return true;
            }

            // With <=, maxRocketCount 3 allows 4 shots.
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


        private IEnumerator ShowTarget(Vector3 position)
        {
            GameObject targetRadiusGameobject =
                GameController.instance.pooler.Fetch("distanceTarget", true);

            targetRadiusGameobject.transform.parent = CameraEntity.current.cachedTransform.parent;

                // The projector size is twice the weapon's attack range at index 0, and it points
                // straight down (x rotation 90) from 2 units above the aim point.
                targetRadiusGameobject.GetComponent<Projector>().orthographicSize =
                weapon.GetAttackRange(0) *2f;

            targetRadiusGameobject.transform.rotation = Quaternion.Euler(90, 0, 0);
            targetRadiusGameobject.transform.position = position + Vector3.up * 2f;

            yield return new WaitForSeconds(2f);

            GameController.instance.pooler.Release(targetRadiusGameobject);
        }
    }
}
