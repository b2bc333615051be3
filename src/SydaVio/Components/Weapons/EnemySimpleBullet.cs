/*
 * An enemy bullet that follows the ground. Shoot turns the shooter's facing by a random yaw
 * between minRadius and maxRadius (defaults -20 and 20), flattens it, and attaches the configured
 * effects. MoveToTarget advances the bullet horizontally each step while easing its height toward
 * terrain height plus half the shooter's or target's height. Catch detaches the same effects.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Entities.Player;
using SydaVio.Entities.Enemies;
using SydaVio.Helpers;
using SydaVio.Entities;
using SydaVio.Extensions;
using SydaVio.Entities.Camera;
using SydaVio.Main.Services;

namespace SydaVio.Components.Weapons
{
	public class EnemySimpleBullet : Bullet
	{
		#region IBullet implementation

		public override void Shoot(GameEntity sourceEntity, GameEntity target, Weapon weapon, float speed, float timeout, bool redirect=false)
		{
			startPosition = GetPosition();
			
			ClearParticles();
			
			cachedTransform.parent = CameraEntity.mainCamera.transform.parent;
			this.target = null;
			this.speed = speed;
			this.direction = Quaternion.Euler(0f, Random.Range(weapon.config.GetFloat("minRadius", -20), weapon.config.GetFloat("maxRadius", 20)), 0f) * sourceEntity.cachedTransform.forward;
			// Zeroing y and renormalizing keeps all speed horizontal, and MoveToTarget sets the
			// height on its own.
			this.direction.y = 0f;
			this.direction.Normalize();
			
			this.sourceEntity = sourceEntity;
			this.weapon = weapon;
			this.timeout = timeout;
			
			this.isStarted = true;
			
			this.target = target;
			
			this.isCollided = false;
			
			contactTerrain = false;
			
			InitLayers();
			
			cachedTransform.LookAt(direction);

			transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");

			// A redirected shot returns before effects are looked up and attached.
			if (redirect)
			{
				return;
			}
            
			effects = weapon.config.GetStringArray("fx_effects");
			fxBank = sourceEntity.config.GetString("fxBank", "");
			if (effects.Length > 0)
			{
				GameController.Service<FXService>().AttachEffects(gameObject, fxBank, effects);
			}
		}

		protected override void Catch()
		{
			if (effects.Length > 0)
			{
				GameController.Service<FXService>().DeattachEffects(gameObject, fxBank, effects);
			}
		}

		public override void MoveToTarget()
		{
			float heightValue = sourceEntity.height / 2f ;
			
			// For example, a target of height 2 gives heightValue 1. Without enemyHalfSizeAttack
			// or a target, half the shooter's height is used.
			if (weapon.config.GetBool("enemyHalfSizeAttack", true) && target != null)
			{
				heightValue = target.height / 2f ;
			}

			cachedTransform.rotation = Quaternion.LookRotation(direction);

			Vector2 valver = new Vector2(cachedTransform.position.x+direction.x*speed*Time.deltaTime, 
			                             cachedTransform.position.z+direction.z*speed*Time.deltaTime);

			float height = GameController.instance.worldFacade.GetHeight(valver.x, valver.y);
			// The factor deltaTime*4 closes about 4*dt of the remaining height gap per step; for
			// example, at dt 0.02 the bullet moves 8% of the way toward the desired height.
			float value = Mathf.Lerp(cachedTransform.position.y, height+heightValue, Time.deltaTime*4f);

			cachedTransform.position = new Vector3(valver.x, value, valver.y);
		}

		string path = null;
		
		void OnDrawGizmosSelected () {
			Gizmos.color = Color.blue ;
			Gizmos.DrawLine (cachedTransform.position, cachedTransform.position + (direction*5)); 
			
			Gizmos.color = Color.white;
		}
		#endregion
	}
}
