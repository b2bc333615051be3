/*
 * A projectile that bounces between enemies. Each time ApplyDamage hits something it raises count,
 * and OnFixedUpdate sees the change and searches a radius for an enemy not yet hit, then homes
 * onto it. The flight ends once targetCount hits (default 4) are reached, no new enemy is found,
 * or the timeout runs out; the disk is then caught and destroyed.
 */
using System.Collections.Generic;

using UnityEngine;

using SydaVio.Helpers;
using SydaVio.Extensions;
using SydaVio.Entities.Player;
using SydaVio.Entities.Enemies;
using SydaVio.Services;
using SydaVio.Entities;
using SydaVio.Entities.Camera;
using SydaVio.Main.Helpers;
using SydaVio.Core;

namespace SydaVio.Components.Weapons
{
	public class DiskBullet : Bullet
	{
		/// <summary>
		/// GUIDs of entities already hit during this flight, so no entity is damaged twice.
		/// </summary>
		List<string> damagedEnemies;
		private float heightValue = 0f;
		/// <summary>
		/// count holds hits so far and oldCount the value already handled, so a new target is
		/// sought once per new hit.
		/// </summary>
		private int count = 0;
		private int oldCount = 0;

		public override void Shoot (GameEntity sourceEntity, Weapon weapon, Vector3 direction, float speed, float timeout, Vector3 targetPoint = default(Vector3), bool redirect = false)
		{
			base.Shoot (sourceEntity, weapon, direction, speed, timeout, targetPoint, redirect);
			heightValue = 1.5f;
			damagedEnemies = new List<string>();
			count = 0;
			oldCount = 0;
			transform.AudioPostEvent("Play_" + weapon.GetSoundKey() + "_Shoot");
		}

		public override void OnFixedUpdate ()
		{

			if (isPaused)
				return;

			if (!isStarted)
				return;
			
			timeout -= Time.deltaTime;
			
			// Runs only after ApplyDamage has raised count since the last step. Shoot starts both
			// at 0, so the first leg follows the launch direction without a search.
			if( oldCount != count )
			{
				oldCount = count;
				target = null;
				GameEntity[]  entities = DamageSenderHelper.GetRangedEntities( sourceEntity, cachedTransform.position,
				                                                           Vector3.forward,
				                                                           360, 2f,
				                                                           weapon.config.GetFloat("bounceRadius", 10.0f));
				
				for (int i = 0; i < entities.Length; i++)
				{
					// The loop keeps the last matching entity in the returned array, which need
					// not be the nearest one.
					if (!damagedEnemies.Contains(entities[i].GUID) &&
					    entities[i] is EnemyEntity)
					{
						target = entities[i];
					}
				}
				
				if (target != null)
				{
					// maxTime is the travel time at the current speed; for example, 8 units at
					// speed 16 gives 0.5 s. MoveToTarget lerps from mv using currentTime divided
					// by maxTime.
					maxTime = Vector3.Distance(target.cachedTransform.position, cachedTransform.position) / speed;
					percent = 0f;
					mv = cachedTransform.position;
					currentTime = 0f;
					direction = (target.cachedTransform.position+new Vector3(0f, target.height/2f, 0f)-cachedTransform.position).normalized;
				}
				else
				{
					// With no enemy left to bounce to, count is set to targetCount so the check
					// below ends the flight in this step.
					count = weapon.config.GetInt("targetCount", 4);
				}
			}

			if ( timeout <= 0 || count >= weapon.config.GetInt("targetCount", 4))
			{
				isStarted = false;
				isCollided = false;
				Catch();
				contactTerrain = false;
				EntityFactory.Destroy(this, false);
			}
			else
			{
				MoveToTarget();
			}
		}

		public override void MoveToTarget ()
		{
            if (target != null)
            {
                currentTime += Time.deltaTime;
                percent = currentTime / maxTime;
                direction = (target.cachedTransform.position + new Vector3(0f, target.height / 2f, 0f) - cachedTransform.position).normalized;
                if (direction.sqrMagnitude > 0)
                {
                    cachedTransform.rotation = Quaternion.LookRotation(direction);
                    // Moves from the bounce start toward the target's mid-height. Vector3.Lerp
                    // clamps percent at 1, so the disk then stays on the target point.
                    cachedTransform.position = Vector3.Lerp(mv, target.cachedTransform.position + new Vector3(0f, target.height / 2f, 0f), percent);
                }
            }
            else
            {
                // Without a target the disk flies straight along direction at speed.
                if (direction.sqrMagnitude > 0)
                {
                    cachedTransform.rotation = Quaternion.LookRotation(direction);
                    cachedTransform.position += direction * speed * Time.deltaTime;
                }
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
				// Terrain contact marks the disk collided only when the ground height under it is
				// below its position, and from then on it deals no further damage.
				float y = GameController.instance.worldFacade.GetHeight(cachedTransform.position.x, cachedTransform.position.z);
				if( y < cachedTransform.position.y)
				{
					isCollided = true;
					contactTerrain = true;
					return;
				}
			}

			if( obj.layer == LayerMask.NameToLayer("Default"))
			{
				// Any Default-layer object stops this disk from dealing further damage.
				isCollided = true;
				return;
			}

			GameEntity entity = obj.GetGameEntity();

			if (entity == null)
				return;
			
			
			if (entity.GUID == sourceEntity.GUID || damagedEnemies.Contains(entity.GUID))
				return;
			
			// && binds tighter than ||, so the hit is skipped when the entity is not attackable,
			// or when it is neither a character nor targetable.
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
				weapon.ApplyDamage(entity);
				damagedEnemies.Add(entity.GUID);
				count++;
			}
		}
	}
}
