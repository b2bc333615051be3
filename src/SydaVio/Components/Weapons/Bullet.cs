/*
 * Moves a projectile on each physics tick and turns its first valid contact into damage through
 * its weapon. A Shoot overload sets the projectile up. The full direction overload flattens the
 * aim onto the ground plane, picks a layer mask by shooter kind, and capsule-casts for a target to
 * home on; the other base overloads only record the start point and play a sound, for subclasses
 * to override. OnFixedUpdate then counts down the timeout, checks flight distance and dead
 * targets, and calls either MoveToTarget or Stop. Trigger and collision callbacks filter contacts
 * through CheckLayer and ApplyDamage, whose isCollided flag makes the next tick call Stop, which
 * plays the end sound, detaches effects and passes the object to EntityFactory.Destroy.
 */
using System;
using System.Linq;
using UnityEngine;
using SydaVio.Entities.Player;
using SydaVio.Entities.Enemies;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Entities.Camera;
using SydaVio.Helpers;
using SydaVio.Services;
using SydaVio.Main.Services;

namespace SydaVio.Components.Weapons
{
    public class Bullet : GameEntity
    {
        /// <summary>
        /// Units per second; the straight path moves speed × deltaTime per tick, and the homing
        /// path uses it to derive maxTime.
        /// </summary>
        protected float speed;
        public bool isCollided;
        protected bool isPaused;

        protected int layerMask;
        protected float maxTime;
        /// <summary>
        /// Fraction of maxTime elapsed on a homing flight, currentTime / maxTime.
        /// </summary>
        protected float percent;
        protected float currentTime;
        /// <summary>
        /// Position at launch, from which a homing flight interpolates toward its target.
        /// </summary>
        protected Vector3 mv;
        /// <summary>
        /// Where the last accepted contact happened: the other collider's transform position for
        /// triggers, or the first contact point for collisions.
        /// </summary>
        protected Vector3 point;
        /// <summary>
        /// 2D position at launch, compared with the current position to enforce flightDistance.
        /// </summary>
        protected Vector2 startPosition;
        public Weapon weapon;
        public GameEntity sourceEntity;

        protected GameEntity target;
        protected Vector3 direction;
        protected bool contactTerrain;
        protected Collider collider;
        /// <summary>
        /// Seconds left before the bullet stops; it stays float.MaxValue until a Shoot overload
        /// sets it.
        /// </summary>
        protected float timeout = float.MaxValue;
        protected string[] effects;
        protected string fxBank;

        /// <summary>
        /// True between the full Shoot and Stop; while it is false, contacts are ignored and
        /// OnFixedUpdate does no movement.
        /// </summary>
        public bool isStarted = false;

        public override void Awake()
        {
            base.Awake();
            collider = GetComponent<Collider>();

            SetAlwaysVisible(true);
            // Pause state follows the GAME_PAUSED event, and a first argument that is not a bool
            // counts as unpaused. While paused, OnFixedUpdate returns before even the base update.
            GlobalEvents.AttachToEvent("GAME_PAUSED", (eventName, objects) => 
            { 
                isPaused = (objects[0] is bool) ? (bool) objects[0] : false;
            });
        }

        public override void OnFetch()
        {

        }

        public override void OnRelease()
        {
            _latestVisibility = -1;
        }

        /// <summary>
        /// Returns true when a contact should be ignored: the bullet itself, its shooter, or any
        /// object whose layer is not named in the weapon's layer section. The weapon config's
        /// 'layers' value names a section of the layers database, and only layers listed there
        /// return false, meaning they can be hit. The database is looked up on every call.
        /// </summary>
        protected bool CheckLayer(GameObject gm)
        {
            if(gm == this.gameObject || gm == sourceEntity.gameObject) return true;

            var database = Helpers.XmlConfigDatabase.GetConfigAccessor("data/config/layers/layers.xml");

            var layerStr = weapon.config.GetString("layers", ""); 
            var layers = database.GetSection(layerStr).GetStringArray("layers");

            for (int i = 0; i < layers.Length; i++)
            {
                if (gm.layer == LayerMask.NameToLayer(layers[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the capsule-cast mask used by HasTarget from all layers except those listed.
        /// Shots from a CharacterEntity also exclude the Player, Hero and bullet layers, so their
        /// target search never picks them; other shooters keep those three layers.
        /// </summary>
        protected virtual void InitLayers()
        {
            if(sourceEntity is CharacterEntity)
            {
                layerMask = ~((1 << LayerMask.NameToLayer("Terrain")) | 
                            (1 << LayerMask.NameToLayer("Player")) |
                            (1 << LayerMask.NameToLayer("Hero")) |
                            (1 << LayerMask.NameToLayer("Big")) |
                            (1 << LayerMask.NameToLayer("Grass")) |
                            (1 << LayerMask.NameToLayer("Ignore Raycast")) |
                            (1 << LayerMask.NameToLayer("grenade")) | 
                            (1 << LayerMask.NameToLayer("items")) |
                            (1 << LayerMask.NameToLayer("Small")) |
                            (1 << LayerMask.NameToLayer("destroyed")) |
                            (1 << LayerMask.NameToLayer("FrustumCamera")) | 
                            (1 << LayerMask.NameToLayer("bullet")) | 
                            (1 << LayerMask.NameToLayer("PlayerParticleCollider")) | 
                            (1 << LayerMask.NameToLayer("FrustumEntity")));
            }
            else
            {
                layerMask = ~((1 << LayerMask.NameToLayer("Terrain")) |
                            (1 << LayerMask.NameToLayer("Big")) |
                            (1 << LayerMask.NameToLayer("Grass")) | 
                            (1 << LayerMask.NameToLayer("Ignore Raycast")) |
                            (1 << LayerMask.NameToLayer("grenade")) | 
                            (1 << LayerMask.NameToLayer("items")) |
                            (1 << LayerMask.NameToLayer("Small")) |
                            (1 << LayerMask.NameToLayer("destroyed")) |
                            (1 << LayerMask.NameToLayer("FrustumCamera")) | 
                            (1 << LayerMask.NameToLayer("PlayerParticleCollider")) | 
                            (1 << LayerMask.NameToLayer("FrustumEntity")));
            }
        }

        /// <summary>
        /// The base forms of these overloads only record the launch point and play the '_Shoot'
        /// event; subclasses override the ones they use.
        /// </summary>
        public virtual void Shoot(GameEntity sourceEntity, GameEntity target, Weapon weapon, float speed, float timeout, bool redirect = false)
        {
            startPosition = GetPosition();
            transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");
        }

        public virtual void Shoot(GameEntity sourceEntity, GameEntity target, Weapon weapon, Weapon anotherWeapon, float speed, float timeout, bool redirect = false)
        {
            startPosition = GetPosition();
            transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");
        }

        public virtual void Shoot(GameEntity sourceEntity, Vector3 target, Weapon weapon, Weapon anotherWeapon, float speed, float timeout, bool redirect = false)
        {
            startPosition = GetPosition();
            transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");
        }

        public virtual void Shoot(GameEntity sourceEntity, Weapon weapon, float speed, float offset, Vector3 targetPoint, bool useRaycast, bool redirect = false)
        {
            startPosition = GetPosition();
            transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");
        }

        /// <summary>
        /// Unlike the overloads above, this one also stores the target and enables the entity, but
        /// it leaves speed, weapon, timeout and isStarted as they are.
        /// </summary>
        public virtual void Shoot(GameEntity sourceEntity, Weapon weapon, Vector3 direction, float speed, float timeout, GameEntity target, bool redirect = false)
        {
            startPosition = GetPosition();
            this.target = target;
            isEnabled = true;
            transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");
        }

		/// <summary>
		/// Full launch along a direction or toward a point. Order matters here: the layer mask and
		/// the direction must be ready, and sourceEntity stored, before HasTarget runs its cast.
		/// </summary>
		public virtual void Shoot(GameEntity sourceEntity, Weapon weapon, Vector3 direction, float speed, float timeout, Vector3 targetPoint = new Vector3(), bool redirect = false)
        {
            startPosition = GetPosition();

            cachedRigidbody.useGravity = false;
            InitLayers();

            // Reparented under the main camera's parent, so the bullet no longer moves with
            // whatever transform held it before.
            cachedTransform.parent = CameraEntity.mainCamera.transform.parent;

            target = null;

			this.speed = speed;

			this.direction = targetPoint != new Vector3() ? direction : (targetPoint - sourceEntity.transform.position).normalized;
            var directionToMouse = targetPoint - sourceEntity.transform.position;
            var targetDirection = directionToMouse.normalized;

            // A zero targetPoint (the default) means no point was given, so a usable direction
            // argument is kept. Otherwise the source-to-point vector wins, and the shooter's
            // forward is the last resort. A point exactly at the world origin therefore counts as
            // none. Example: with the source at the origin and the point at (3,5,4), the vector is
            // normalized, then flattened and normalized below, so the flight direction becomes
            // (0.6, 0, 0.8).
            if(direction.sqrMagnitude >= 0.01f && targetPoint == new Vector3())
            {
                this.direction = direction;
            }
            else if(targetDirection.sqrMagnitude >= 0.01)
            {
                this.direction = targetDirection;
            }
            else
            {
                this.direction = sourceEntity.cachedTransform.forward;
            }

            this.direction.y = 0.0f;
            this.direction.Normalize();

			this.sourceEntity = sourceEntity;
			this.weapon = weapon;
			this.timeout = timeout;

            // A hit from the forward capsule cast turns the shot into a homing one. maxTime is the
            // travel time at this speed; for example, 20 units at speed 10 gives 2 seconds.
            target = HasTarget();
            if(target != null)
            {
                maxTime = Vector3.Distance(target.cachedTransform.position, cachedTransform.position) / speed;
                percent = 0;
                mv = cachedTransform.position;
                currentTime = 0;
            }

            isCollided = false;
			contactTerrain = false;

            isStarted = true;

			transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");

			// Redirected shots return here, so they attach no fx_effects and skip the final
			// isEnabled assignment.
			if (redirect)
			{
				return;
			}

			// The effects and the bank are kept in fields so that Catch can detach the same set.
			effects = weapon.config.GetStringArray("fx_effects");
			fxBank = sourceEntity.config.GetString("fxBank", "");
			if (effects.Length > 0)
			{
                GameController.Service<FXService>().AttachEffects(gameObject, fxBank, effects);
			}

            isEnabled = true;
        }

        // A bullet sent back by a shield (ReflectionEffect): with a newWeapon it flies to the point oldForward (a rocket),
        // else along the direction oldForward back to ogPosition.
        public void Shoot(GameEntity sourceEntity, Vector3 oldForward, Weapon oldWeapon, Weapon newWeapon = null, float bulletSpeed = 0f, float timeout = 0f, Vector3 ogPosition = new Vector3(), bool useInterp = false)
        {
            // Both branches pass redirect = true. With a new weapon, the point-target overload
            // runs with newWeapon as weapon and oldWeapon as anotherWeapon. Otherwise the
            // direction overload runs with ogPosition as its targetPoint, so a non-zero ogPosition
            // decides the direction.
            if (newWeapon != null) Shoot(sourceEntity, oldForward, newWeapon, oldWeapon, bulletSpeed, timeout, true);
            else Shoot(sourceEntity, oldWeapon, oldForward, bulletSpeed, timeout, ogPosition, true);
        }

        public virtual void Reset()
        {
        }

        /// <summary>
        /// On each physics tick, pause and start are checked first, then the timeout, dead-target,
        /// flight-distance and collision checks. Inside FixedUpdate, Time.deltaTime is the fixed
        /// step.
        /// </summary>
        public override void OnFixedUpdate()
        {
            if(isPaused) { return; }

            base.OnFixedUpdate();
            if (!isStarted) { return; }

            timeout -= Time.deltaTime;

            // A homing shot ends when its enemy has died or, for a giant boss part, when the
            // part's parent has died.
            if ((target as EnemyEntity != null && (target as EnemyEntity).isDeath) || 
                (target as Entities.Enemies.Giant.GiantBossPart != null && (target as Entities.Enemies.Giant.GiantBossPart).GetParent().isDeath))
            {
                Stop();
            }

            // Distance is measured in 2D from the launch point; flightDistance defaults to 50.
            var dist = Vector2.Distance(startPosition, GetPosition());
            if (dist > weapon.config.GetFloat("flightDistance", 50f))
            {
                StopByDistance();
            }

            // ApplyDamage sets isCollided, so a hit is turned into Stop here on the following
            // tick.
            if (timeout <= 0 || isCollided)
            {
                Stop();
            }
            else
            {
                MoveToTarget();
            }
        }

        /// <summary>
        /// The flags are cleared before Catch and destruction, so the object starts clean the next
        /// time it is shot.
        /// </summary>
        protected void Stop()
        {
            isStarted = false;
            isCollided = false;
            Catch();
            contactTerrain = false;
            EntityFactory.Destroy(this);
        }

        /// <summary>
        /// Plays FX_BulletDistruct for 3 seconds at the current position unless the weapon's
        /// showHideEffect is false.
        /// </summary>
        protected void StopByDistance()
        {
            if (weapon.config.GetBool("showHideEffect", true))
            {
                FXManager.current.PlayFX("FX_BulletDistruct", cachedTransform.position, Quaternion.identity, 3.0f);
            }
            Stop();
        }

        /// <summary>
        /// Homing: the bullet aims at the target's mid-height (height / 2) and interpolates from mv
        /// by percent, so it follows a moving target. Vector3.Lerp clamps percent at 1, which
        /// leaves the bullet on the aim point after maxTime; with maxTime 2 s, it is halfway after
        /// 1 s. Straight: the bullet advances speed × deltaTime, so speed 20 at 0.02 s moves it 0.4
        /// units.
        /// </summary>
        public virtual void MoveToTarget()
        {
            if (target != null)
            {
                currentTime += Time.deltaTime;
                percent = currentTime / maxTime;
                direction = (target.cachedTransform.position + new Vector3(0.0f, target.height / 2.0f, 0.0f) - cachedTransform.position).normalized;
                if (direction.sqrMagnitude > 0)
                {
                    cachedTransform.rotation = Quaternion.LookRotation(direction);
                    cachedTransform.position = Vector3.Lerp(mv, target.cachedTransform.position + new Vector3(0.0f, target.height / 2.0f, 0.0f), percent);
                }
            }
            else
            {
                if (direction.sqrMagnitude > 0)
                {
                    cachedTransform.rotation = Quaternion.LookRotation(direction);
                    cachedTransform.position += (direction * speed * Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Sweeps a capsule matching the shooter's CharacterController, at four times its radius,
        /// 1000 units along direction through layerMask. Returns the nearest hit that is
        /// attackable, targetable, not a friend, and within about 45.6 degrees of the shooter's
        /// forward (dot product at least 0.7). The shooter must have a CharacterController; if
        /// nothing matches, the result is null.
        /// </summary>
        protected GameEntity HasTarget()
        {
            var capsule = sourceEntity.GetComponent<CharacterController>();

            // point0 is the capsule's bottom, half the height below its centre, and point1 is its
            // top.
            var point0 = sourceEntity.cachedTransform.transform.position + capsule.center + Vector3.up * -capsule.height * 0.5f;
            var point1 = point0 + Vector3.up * capsule.height;

            var hits = Physics.CapsuleCastAll(point0, point1, capsule.radius * 4, direction, 1000.0f, layerMask);

            foreach (var hit in hits.OrderBy(x => x.distance))
            {
                var gm = hit.transform.gameObject.GetGameEntity();
                if(gm == null) continue;

                if (InteractionHelper.IsAttackable(gm.gameObject, sourceEntity) && InteractionHelper.IsTargetable(gm.gameObject, sourceEntity))
                {
                    if (sourceEntity.IsFriend(gm)) continue;
                    if (Vector3.Dot(sourceEntity.cachedTransform.forward, (gm.cachedTransform.position - sourceEntity.cachedTransform.position).normalized) < 0.7f) continue;

                    return gm;
                }
            }

            return null;
        }

        /// <summary>
        /// For an ignored contact, IgnoreCollision is set on that collider pair so it stops
        /// reporting, and the method returns before any damage.
        /// </summary>
        public override void OnTriggerEnter(Collider c)
        {
            if(!isStarted) return;
            
            if (CheckLayer(c.gameObject)) { Physics.IgnoreCollision(collider, c.gameObject.GetComponent<Collider>()); return; }

            point = c.transform.position;
            ApplyDamage(c.gameObject);
            base.OnTriggerEnter(c);
        }

        public override void OnCollisionEnter(Collision c)
        {
            if (!isStarted) return;

			if (CheckLayer(c.gameObject)) { Physics.IgnoreCollision(collider, c.collider); return; }

            point = c.contacts[0].point;
            ApplyDamage(c.gameObject);
            base.OnCollisionEnter(c);
        }

        /// <summary>
        /// Checks run in order and the first match decides. Terrain counts as a hit only when the
        /// ground height at this x,z is below the bullet. Other bullets are passed through, and
        /// anything on Default stops the bullet without damage. If the entity is missing, is the
        /// shooter, is not attackable, is a non-character that is not targetable, or is a friend,
        /// the bullet keeps flying.
        /// </summary>
        protected virtual void ApplyDamage(GameObject obj)
        {
            if (!isStarted) return;

            if (isCollided) return;

            if (obj.layer == LayerMask.NameToLayer("Terrain"))
            {
                var height = GameController.instance.worldFacade.GetHeight(cachedTransform.position.x, cachedTransform.position.z);
                if(height < cachedTransform.position.y) 
                {
                    isCollided = true;
                    contactTerrain = true;
                    return;
                }
            }

            var entity = obj.GetGameEntity();
            if (entity is Bullet) return;

            if (obj.layer == LayerMask.NameToLayer("Default"))
            {
                isCollided = true;
                return;
            }

            if (entity == null) return;
            if (entity.GUID == sourceEntity.GUID) { return; }
            if (!InteractionHelper.IsAttackable(entity, sourceEntity) ||
                (!(entity is CharacterEntity) && !InteractionHelper.IsTargetable(entity, sourceEntity))) return;

            if (sourceEntity.IsFriend(entity)) return;

            // Set before damage, so a second contact in the same tick is ignored and the next
            // fixed update calls Stop.
            isCollided = true;

			if (entity.gameObject.layer != layerMask)
			{
				transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_BulletApply");
				weapon.ApplyDamage(entity);
			}
		}

        /// <summary>
        /// Runs from Stop: plays the '_Explotion' event when a weapon config exists, and detaches
        /// the effects attached at launch.
        /// </summary>
        protected virtual void Catch()
        {
            if (weapon != null && weapon.config != null)
            {
                transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Explotion");   
            }

                if (effects != null && effects.Length > 0)
                {
                GameController.Service<FXService>().DeattachEffects(gameObject, fxBank, effects);
            }
        }

        /// <summary>
        /// Reaches only the particle systems on this object itself, not those on children. Stop
        /// halts emission, while ClearParticles below removes particles that are already alive.
        /// </summary>
        protected void StopParticles()
        {
            ParticleSystem[] ps = GetComponents<ParticleSystem>();

            foreach (ParticleSystem p in ps)
            {
                p.Stop();
            }
        }

        protected void ClearParticles()
        {
            ParticleSystem[] ps = GetComponents<ParticleSystem>();

            foreach (ParticleSystem p in ps)
            {
                p.Clear();
            }
        }
    }
}
