/*
 * Flies a rocket along a Bezier curve from its launch point to an entity or to the ground under a
 * point, with a pooled trail effect following it. The base OnFixedUpdate still counts down the
 * timeout and calls the overridden MoveToTarget, which samples the curve by elapsed time. This
 * class then rebuilds the curve every 0.1 s once an entity target's transform has changed. Catch
 * replaces the base ending with an explosion effect and, after terrain contact, deals damage to
 * the target or to everything within the second weapon's range.
 */
using UnityEngine;
using System.Collections.Generic;
using SydaVio.Services;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Interfaces;
using SydaVio.Entities.Player;
using SydaVio.Entities.Enemies.Giant;
using SydaVio.Entities.Camera;
using SydaVio.Components.FX;
using SydaVio.Helpers;
using SydaVio.Entities;
using SydaVio.DamageSystem.Components;
using System.Collections;
using SydaVio.Main.Services;
using SydaVio.Main.Helpers;

namespace SydaVio.Components.Weapons
{
    public class RocketBullet : Bullet
    {
        private Vector3 armBegin, armEnd;
        private Vector3 oldPosition;
        private Bezier bazier;

        /// <summary>
        /// Seconds between curve rebuilds once state is set.
        /// </summary>
        private const float mTimeout = 0.1f;
        private float currentTimeout;
        private Vector3 beginPosition, defaultPosition;
        private Vector3 random1, random2;
        private FXСhasingEntity fxСhasing;

        private Weapon anotherWeapon;
        /// <summary>
        /// Becomes true the first time the target's transform reports a change, and only a Shoot
        /// clears it.
        /// </summary>
        private bool state;

        public override void Shoot(GameEntity sourceEntity, GameEntity target, Weapon weapon, Weapon anotherWeapon, float speed, float timeout, bool redirect = false)
        {
            transform.AudioPostEvent("Start_" + sourceEntity.name + "_Rocket");
            startPosition = GetPosition();

			cachedTransform.parent = CameraEntity.mainCamera.transform.parent;

			cachedRigidbody.useGravity = false;

            var t = GameController.instance.pooler.Fetch(weapon.config.GetString("trail_fx"));
            fxСhasing = t.AddComponent<FXСhasingEntity>();

            this.speed = speed;
            this.sourceEntity = sourceEntity;
            this.weapon = weapon;
			this.anotherWeapon = anotherWeapon;
            this.timeout = timeout;

            isStarted = true;
            isCollided = false;
            this.target = target;

            beginPosition = cachedTransform.position;

            // Random.Range with ints excludes the maximum: random1's x and z are 10–14 and its y
            // is 3–6, while random2's x and z are −15–14 and its y is 0–11. Since Vector3.up has
            // zero x and z, armEnd is (0, random2.y, 0). With forward (0,0,1) and random1
            // (12,5,14), armBegin is (0,5,14).
            random1 = new Vector3(Random.Range(10, 15), Random.Range(3, 7), Random.Range(10, 15));
            random2 = new Vector3(Random.Range(-15, 15), Random.Range(0, 12), Random.Range(-15, 15));

            armBegin = new Vector3(cachedTransform.forward.x * random1.x, random1.y, cachedTransform.forward.z * random1.z);
            armEnd = new Vector3(Vector3.up.x * random2.x, random2.y, Vector3.up.z * random2.z);
            // The curve ends at the target's position, raised by height / 1.5.
            bazier = new Bezier(beginPosition, armBegin, armEnd, 
                target.cachedTransform.position + new Vector3(0.0f, target.height / 1.5f, 0.0f));
            direction = cachedTransform.forward;

            // Flight time is the curve length over speed; 30 units at speed 15 takes 2 seconds for
            // percent to reach 1.
            maxTime = bazier.GetDistance() / speed;

            // A zero oldPosition marks that there is no previous sample, so the first MoveToTarget
            // places the rocket without turning it.
            oldPosition = Vector3.zero;
            currentTime = 0.0f;
            currentTimeout = 0.0f;
            
            state = false;
            contactTerrain = false;

            // Starts the fetched trail following this transform. Reset and Catch stop it, so a
            // Shoot must set fxСhasing first.
            fxСhasing.StartСhasing(cachedTransform);

            InitLayers();

			transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");
        }

		/// <summary>
		/// Point form: the curve ends at the ground height under the point's x,z, minus 0.5, and
		/// the point's own y is ignored; for example, point (10, 99, 4) over ground height 2 ends
		/// at (10, 1.5, 4). Because target is null, no rebuild ever starts, and Catch skips the
		/// direct-hit branch.
		/// </summary>
		public override void Shoot(GameEntity sourceEntity, Vector3 target, Weapon weapon, Weapon anotherWeapon, float speed, float timeout, bool redirect = false)
		{
            transform.AudioPostEvent("Start_" + sourceEntity.name + "_Rocket");
            startPosition = GetPosition();

			cachedTransform.parent = CameraEntity.mainCamera.transform.parent;

			cachedRigidbody.useGravity = false;

			var t = GameController.instance.pooler.Fetch(weapon.config.GetString("trail_fx"));
			fxСhasing = t.AddComponent<FXСhasingEntity>();

			this.speed = speed;
			this.sourceEntity = sourceEntity;
			this.weapon = weapon;
			this.anotherWeapon = anotherWeapon;
			this.timeout = timeout;

			isStarted = true;
			isCollided = false;
			this.target = null;

			beginPosition = cachedTransform.position;

			random1 = new Vector3(Random.Range(10, 15), Random.Range(3, 7), Random.Range(10, 15));
            random2 = new Vector3(Random.Range(-15, 15), Random.Range(0, 12), Random.Range(-15, 15));

			armBegin = new Vector3(cachedTransform.forward.x * random1.x, random1.y, cachedTransform.forward.z * random1.z);
            defaultPosition = new Vector3(target.x, GameController.instance.worldFacade.GetHeight(target.x, target.z), target.z) + Vector3.down / 2.0f;
            // Vector3.up's x and z are 0, so armEnd is (0, r, 0), with r from 0 to 11.
            armEnd = new Vector3(Vector3.up.x * random2.x, Random.Range(0, 12), Vector3.up.z * random2.y);
            bazier = new Bezier(beginPosition, armBegin, armEnd, defaultPosition);
			direction = cachedTransform.forward;

			maxTime = bazier.GetDistance() / speed;

			oldPosition = Vector3.zero;
			currentTime = 0.0f;
            currentTimeout = 0.0f;

            state = false;
			contactTerrain = false;

			fxСhasing.StartСhasing(cachedTransform);

            InitLayers();

			transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");
		}

		public override void Reset()
        {
            fxСhasing.Stop();
        }

        /// <summary>
        /// Advances time, samples the curve at currentTime / maxTime, and faces along the step from
        /// the previous sample. It uses neither this.target nor speed directly.
        /// </summary>
        public override void MoveToTarget()
        {
            currentTime += Time.deltaTime;
            percent = currentTime / maxTime;
            if (oldPosition != Vector3.zero)
            {
                direction = (bazier.GetPointAtTime(percent) - oldPosition).normalized;
                cachedTransform.rotation = Quaternion.LookRotation(direction);
            }
            cachedTransform.position = bazier.GetPointAtTime(percent);

            oldPosition = cachedTransform.position;
        }

        public override void OnFixedUpdate()
        {
            if(isPaused) { return; }

            base.OnFixedUpdate();

            currentTimeout += Time.deltaTime;

            // Transform.hasChanged is not reset in this class, and state stays true once set
            // anyway.
            if (!state && target != null && target.cachedTransform.hasChanged)
            {
                state = true;
            }

            // Rebuilds the curve from the current position, using the flat forward vectors of the
            // rocket and the target as arms. Timing then restarts, so percent runs from 0 over the
            // new curve's length.
            if (state && currentTimeout > mTimeout)
            {
                currentTimeout = 0.0f;

                armBegin = new Vector3(cachedTransform.forward.x, 0.0f, cachedTransform.forward.z);
                armEnd = new Vector3(target.cachedTransform.forward.x, 0.0f, target.cachedTransform.forward.z);
                bazier = new Bezier(cachedTransform.position, armBegin, armEnd, 
                    target.cachedTransform.position + new Vector3(0.0f, target.height / 1.5f, 0.0f));
                maxTime = bazier.GetDistance() / speed;
                oldPosition = Vector3.zero;
                currentTime = 0.0f;
                currentTimeout = 0.0f;
                percent = 0.0f;
            }
        }

        /// <summary>
        /// Overrides the base ending completely. With no 'rocketExplotionEffect' list, a pooled
        /// 'explotion_fx' object is played by a coroutine on GameController, which keeps running
        /// after this rocket is destroyed. Otherwise those effects are attached and detached at
        /// once through the configured path.
        /// </summary>
        protected override void Catch()
        {
            if (weapon != null && weapon.config != null)
            {
                var effects = weapon.config.GetStringArray("rocketExplotionEffect");
                if (effects == null || effects.Length == 0)
                {
                    var fx = GameController.instance.pooler.Fetch(weapon.config.GetString("explotion_fx"));
                    GameController.instance.StartCoroutine(Explotion(fx.transform));
                }
                else
                {
                    GameController.Service<FXService>().AttachEffects(gameObject, weapon.config.GetString("fxRocketExplotionEffectPath"), effects);
                    GameController.Service<FXService>().DeattachEffects(gameObject, weapon.config.GetString("fxRocketExplotionEffectPath"), effects);
                }
            }

            fxСhasing.Stop();
            
            // Damage follows only the terrain contact flagged by ApplyDamage. A target within
            // RocketSpell's searchRadius takes the weapon's hit, which requires the weapon to be a
            // ShootingWeapon. Otherwise, every entity in a 360-degree sweep within anotherWeapon's
            // range gets its first damage block, except giant parts whose parent is the shooter.
            if (contactTerrain)
            {
                if (target != null && GetEffectiveDistance(target.gameObject) < ConfigDatabase.instance.GetSection("damageeffects", "RocketSpell").GetFloat("searchRadius"))
                {
                    (weapon as ShootingWeapon).ApplyDamage(target);
                }
                else
                {
                    var entities = DamageSenderHelper.GetRangedEntities(sourceEntity, cachedTransform.position, cachedTransform.forward, 360, 2.0f, anotherWeapon.GetAttackRange());
                    var damageProcessor = sourceEntity.GetComponent<DamageProcessor>();
                    for (int i = 0; i < entities.Length; i++)
                    {
                        var part = entities[i] as GiantBossPart;
                        if (part != null && part.GetParent().GUID != sourceEntity.GUID)
                        {
                            damageProcessor.SendDamage(entities[i], anotherWeapon.GetDamageBlock(0));
                        }
                        else if (part == null)
                        {
                            damageProcessor.SendDamage(entities[i], anotherWeapon.GetDamageBlock(0));
                        }
                    }
                }

                transform.AudioPostEvent(sourceEntity.name + "_RocketExplotion");
            }
        }

        /// <summary>
        /// Deactivating the effect for one frame and reactivating it makes its components get
        /// OnEnable again. It is then placed at the contact point and returned to the pool after 3
        /// seconds.
        /// </summary>
        private IEnumerator Explotion(Transform fx)
        {
            fx.gameObject.SetActive(false);
            yield return null;
            fx.gameObject.SetActive(true);

            fx.position = point;
            fx.rotation = Quaternion.identity;

            yield return new WaitForSeconds(3.0f);

            GameController.instance.pooler.Release(fx.gameObject);
        }

        /// <summary>
        /// Editor view that draws the current curve as red segments, sampled every 0.01.
        /// </summary>
        void OnDrawGizmos()
        {
            if (bazier == null) { return; }

            Gizmos.color = Color.red;
            var previousPoint = bazier.GetPointAtTime(0.0f);
            for (float f = 0.01f; f <= 1; f += 0.01f)
            {
                var lerpPoint = bazier.GetPointAtTime(f);
                Gizmos.DrawLine(previousPoint, lerpPoint);
                previousPoint = lerpPoint;
            }
        }
    }
}
