/*
 * A bullet that passes through enemies. It homes on its target until the first hit, then flies
 * along the ground easing toward 1.5 above the terrain, and it damages each entity at most once.
 * OnFixedUpdate stops it by distance from the start (flightDistance, default 50) or by timeout.
 * ApplyDamage records hit GUIDs and switches the movement mode.
 */
using System.Collections.Generic;

using UnityEngine;

using SydaVio.Helpers;
using SydaVio.Entities.Player;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Camera;
using SydaVio.Entities;
using SydaVio.Services;
using SydaVio.Extensions;
using SydaVio.Main.Helpers;
using SydaVio.Main.Services;
using SydaVio.Core;

namespace SydaVio.Components.Weapons
{
	public class PiercingBullet : Bullet
	{
		List<string> damagedEnemies;
		private float heightValue = 0f;
		/// <summary>
		/// True until the first hit; MoveToTarget uses it to choose between homing flight and
		/// ground-following flight.
		/// </summary>
		private bool isFirstEnemy = false;

		public override void Shoot (GameEntity sourceEntity, Weapon weapon, Vector3 direction, float speed, float timeout, Vector3 targetPoint = default(Vector3), bool redirect = false)
		{
			base.Shoot (sourceEntity, weapon, direction, speed, timeout, targetPoint, redirect);
			heightValue = 1.5f;
			damagedEnemies = new List<string>();
			isFirstEnemy = true;
			transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");
		}

		public override void OnFixedUpdate ()
		{

			if (isPaused)
				return;

			if (!isStarted)
				return;

			
			timeout -= Time.deltaTime;

			// Both stop checks run every step, and MoveToTarget still runs after StopByDistance as
			// long as the timeout has not expired.
			float distance = Vector2.Distance(startPosition, GetPosition());
			if (distance > weapon.config.GetFloat("flightDistance", 50f))
			{
				StopByDistance();
			}

			if (timeout <= 0)
			{
				Stop();
			}
			else
			{
				MoveToTarget();
			}
		}
		
		public override void MoveToTarget ()
		{
			if( isFirstEnemy )
			{
				if (target != null)
				{
					currentTime += Time.deltaTime;
					// Moves from mv toward the target's mid-height. Vector3.Lerp clamps percent at
					// 1 once currentTime passes maxTime.
					percent = currentTime / maxTime;

					direction = (target.cachedTransform.position+new Vector3(0f, target.height/2f, 0f)-cachedTransform.position).normalized;
					if (direction.sqrMagnitude > 0)
					{
						cachedTransform.rotation = Quaternion.LookRotation(direction);
						cachedTransform.position = Vector3.Lerp(mv, target.cachedTransform.position+new Vector3(0f, target.height/2f, 0f), percent);
					}
				}
				else
				{
					if (direction.sqrMagnitude > 0)
					{
						cachedTransform.rotation = Quaternion.LookRotation(direction);
						cachedTransform.position += direction * speed * Time.deltaTime;
					}
				}
			}
			else
			{
				cachedTransform.rotation = Quaternion.LookRotation(direction);

				Vector2 valver = new Vector2(cachedTransform.position.x+direction.x*speed*Time.deltaTime, 
				                             cachedTransform.position.z+direction.z*speed*Time.deltaTime);

				float height = GameController.instance.worldFacade.GetHeight(valver.x, valver.y);
				// Eases the height toward terrain plus 1.5 with factor deltaTime*2; for example,
				// at dt 0.02 it closes 4% of the gap per step.
				float value = Mathf.Lerp(cachedTransform.position.y, height+heightValue, Time.deltaTime*2f);

				cachedTransform.position = new Vector3(valver.x, value, valver.y);

			}
		}
		
		protected override void ApplyDamage (GameObject obj)
		{

			if (!isStarted)
				return;

			if (isCollided)
				return;

			//Land behind bullet
			if( obj.layer == LayerMask.NameToLayer("Terrain"))
			{
				float y = GameController.instance.worldFacade.GetHeight(cachedTransform.position.x, cachedTransform.position.z);
				if( y < cachedTransform.position.y)
				{
					isCollided = true;
					contactTerrain = true;
					return;
				}
			}

			GameEntity entity = obj.GetGameEntity();

			if (entity == null)
				return;
			
			
			// Shoot recreates damagedEnemies, so each entity is hit at most once per flight.
			if (entity.GUID == sourceEntity.GUID || damagedEnemies.Contains(entity.GUID))
				return;
			
			if (!InteractionHelper.IsAttackable(entity, sourceEntity)
			    || (!(entity is CharacterEntity))
			    && !InteractionHelper.IsTargetable(entity, sourceEntity))
				return;
			
			if (sourceEntity.IsFriend(entity))
			{
				return;
			}
			
			if (entity.gameObject.layer != layerMask)
			{
				this.transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_BulletApply");
				weapon.ApplyDamage(entity);
				damagedEnemies.Add(entity.GUID);
				isFirstEnemy = false;
				// After a hit, direction points from the shooter toward the target when one exists
				// and is then flattened, so the bullet keeps going horizontally.
				if (target != null)
					direction = (target.cachedTransform.position-sourceEntity.cachedTransform.position).normalized;
				direction.y = 0f;
			}
		}
	}
}
