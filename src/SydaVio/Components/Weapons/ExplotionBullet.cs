/*
 * A bullet that explodes on the first hostile it touches. After the terrain, self, attackability
 * and friend checks, it marks itself collided, plays the explotionFx effect at the entity, and
 * calls the weapon's position-based ApplyDamage there.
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
	public class ExplotionBullet : Bullet
	{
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
			
			if (entity.GUID == sourceEntity.GUID)
				return;
			
			if (!InteractionHelper.IsAttackable(entity, sourceEntity)
			    || (!(entity is CharacterEntity))
			    && !InteractionHelper.IsTargetable(entity, sourceEntity))
				return;
			
			if (sourceEntity.IsFriend(entity))
			{
				return;
			}
			
			// isCollided is set before the layer check, so even a hit on layerMask stops the
			// bullet from dealing any later damage.
			isCollided = true;
			if (entity.gameObject.layer != layerMask)
			{
				FXManager.current.PlayFX(weapon.config.GetString("explotionFx", "FX_GunExplotion"), entity.cachedTransform.position, 5f);
				weapon.ApplyDamage(entity.cachedTransform.position);
			}
		}
	}
}
