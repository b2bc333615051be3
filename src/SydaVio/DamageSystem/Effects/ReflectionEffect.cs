/*
 * Gives the entity a pooled shield object that reflects bullets. Start parents the shield at half
 * the entity's height, scaled by six, and routes its SpellCollider hits to Collision, which
 * re-fires a started foreign bullet as a shot owned by the entity. Incoming damage from an
 * EnemyShootingWeapon is scaled down and loses its hang effects. Stop plays the shield's end
 * animation and returns it to the pool half a second later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SydaVio.Main.Services;
using SydaVio.Extensions;
using SydaVio.Components.Character;
using SydaVio.Entities.Player;
using SydaVio.Core;
using SydaVio.Components.Weapons;

namespace SydaVio.DamageSystem.Effects
{
	public class ReflectionEffect : DamageEffect
	{
		/// <summary>
		/// The entity carrying the effect, set in Start; bullets it fired are never reflected.
		/// </summary>
		GameEntity source;
		GameObject fxObject;
		SpellCollider spellCollider;

		public ReflectionEffect(string name) : base(name)
		{
		}

		public override void Start(Components.DamageEffectProcessor effectProcessor)
		{
			base.Start(effectProcessor);
			fxObject = GameController.instance.pooler.Fetch(GetString("fxEffect", ""), true);

			spellCollider = fxObject.GetComponent<SpellCollider>();
			spellCollider.collision = Collision;

			source = effectProcessor.Entity;
			fxObject.layer = source.gameObject.layer;
			fxObject.transform.parent = source.cachedTransform;
			fxObject.transform.localPosition = new Vector3(0f, source.height / 2.0f, 0f);
			fxObject.transform.rotation = Quaternion.identity;
			fxObject.transform.localScale = new Vector3(6f, 6f, 6f);

			fxObject.GetComponent<Animator>().CrossFadeIfExist("shield_start", 0f);
			for (int i = 0; i < fxObject.transform.childCount; i++)
			{
				fxObject.transform.GetChild(i).gameObject.SetActive(true);
			}
		}

		void Collision(GameObject gameObject)
		{
			GameEntity ent = gameObject.GetGameEntity();
			// Hits on the protected entity itself are ignored.
			if (gameObject == effectProcessor.Entity.gameObject)
				return;
			// Rockets are tested first so they take this branch, not the general Bullet one below.
			if (ent != null && ent is RocketBullet )
			{

				Bullet bullet = ent as Bullet;
				if (bullet.sourceEntity.gameObject == source.gameObject)
				{
					return;
				}

				if (!bullet.isStarted)
				{
					return;
				}

				// Collision with the original shooter is turned back on so the returned bullet can
				// hit it, while the shield and its wearer are excluded.
				Physics.IgnoreCollision(bullet.GetComponent<Collider>(), bullet.sourceEntity.GetComponent<Collider>(), false);
				Physics.IgnoreCollision(bullet.GetComponent<Collider>(), source.GetComponent<Collider>());
				Physics.IgnoreCollision(bullet.GetComponent<Collider>(), spellCollider.GetComponent<Collider>());

				// A new weapon with the bullet's config but owned by the wearer, so the reflected
				// shot counts as the wearer's.
				ShootingWeapon newWeapon = new ShootingWeapon(bullet.weapon.config, source);
				bullet.cachedTransform.rotation = Quaternion.LookRotation(source.cachedTransform.forward);
				// Despite its name, this holds the shooter's position, passed as Shoot's second
				// argument.
				Vector3 oldForward = bullet.sourceEntity.cachedTransform.position;
				bullet.Reset();
				GameController.Service<Achievements.AchievementService>().ProcessEvent("IRON_REFLECTION_EVENT");
				// Speed is bulletSpeed times bulletSpeedModValue, so 20 and 1.5 give 30; a missing
				// value gives 0.
				bullet.Shoot(
					source, 
					oldForward, 
					newWeapon:newWeapon,
					oldWeapon:newWeapon,
					bulletSpeed:newWeapon.config.GetFloat("bulletSpeed", 0f) * GetFloat("bulletSpeedModValue", 0f), 
					timeout: newWeapon.config.GetFloat("bulletTimeout", 0f), 
					useInterp:true	
					);
				return;
			}

			if (ent != null && ent is Bullet)
			{
				Bullet bullet = ent as Bullet;
				if (bullet.sourceEntity.gameObject == source.gameObject)
				{
					return;
				}

				if (!bullet.isStarted)
				{
					return;
				}

				Physics.IgnoreCollision(bullet.GetComponent<Collider>(), bullet.sourceEntity.GetComponent<Collider>(), false);
				Physics.IgnoreCollision(bullet.GetComponent<Collider>(), source.GetComponent<Collider>());
				Physics.IgnoreCollision(bullet.GetComponent<Collider>(), spellCollider.GetComponent<Collider>());

				ShootingWeapon newWeapon = new ShootingWeapon(bullet.weapon.config, source);

				// Horizontal direction from the wearer to the shooter: (3, 4, 4) normalized,
				// flattened and renormalized gives (0.6, 0, 0.8).
				Vector3 oldForward = (bullet.sourceEntity.cachedTransform.position - source.transform.position).normalized;
				oldForward.y = 0f;
				oldForward.Normalize();
				Vector3 position = bullet.sourceEntity.cachedTransform.position;
				GameController.Service<Achievements.AchievementService>().ProcessEvent("IRON_REFLECTION_EVENT");
				bullet.Shoot(
					source,
					oldWeapon: newWeapon,
					oldForward: oldForward,
					bulletSpeed: newWeapon.config.GetFloat("bulletSpeed", 0f) * GetFloat("bulletSpeedModValue", 0f),
					timeout: newWeapon.config.GetFloat("bulletTimeout", 0f),
					ogPosition: position, 
					useInterp: true
					);

				return;
			}
		}

		public override void PassReceive(Damage damage)
		{
			base.PassReceive(damage);
			if (damage.parentBlock.GetSourceWeapon() is EnemyShootingWeapon)
			{
				// The multiplier is percent/100 times the value multiplier/100: percent 20 and
				// multiplier 100 turn 50 damage into 10.
				damage.damageValue *= GetFloat("percent", 0f) / 100f * (GetValueMultiplier("percent", 1f) / 100f);
				damage.ClearHangEffects();
			}
		}

		public override void Stop()
		{
			base.Stop();
			GameController.instance.StartCoroutine(StopShield());
		}

		IEnumerator StopShield()
		{
			if (fxObject != null)
			{
				fxObject.GetComponent<Animator>().CrossFadeIfExist("shield_end", 0f);
				// The half-second wait lets shield_end play before the object goes back to the
				// pool.
				yield return new WaitForSeconds(0.5f);
				GameController.instance.pooler.Release(fxObject.gameObject);
			}
			yield return null;
		}
	}
}
