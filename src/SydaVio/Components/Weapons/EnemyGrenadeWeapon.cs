/*
 * Fires an enemy grenade by reusing a bullet object already in the shooter's hierarchy instead of
 * spawning one. CreateBullet finds the transform named by bulletName, takes its Bullet component,
 * and launches it at targetPos with the configured speed, trajectory offset and raycast flag.
 */
using System.Collections;

using UnityEngine;

using SydaVio.Entities;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;

namespace SydaVio.Components.Weapons
{
	public class EnemyGrenadeWeapon : EnemyShootingWeapon
	{
		#region constructors
		public EnemyGrenadeWeapon(XmlSectionAccessor config, GameEntity entity) : base(config,entity)
		{
		}
		
		public EnemyGrenadeWeapon(XmlSectionAccessor config, GameEntity entity, Hashtable data) : base(config,entity,data)
		{
		}
		
		#endregion
		
		public override void CreateBullet(Vector3 targetPos)
		{
			Transform trt = sourceEntity.transform.FindTransformByName(config.GetString("bulletName",""));
			if( trt != null )
			{
				Bullet bullet = trt.gameObject.GetComponent<Bullet>();
				if( bullet != null )
				{
					// The bullet's collider is set to ignore the shooter's collider, so the two
					// cannot collide.
					Physics.IgnoreCollision( bullet.GetComponent<Collider>(), sourceEntity.GetComponent<Collider>() );
					bullet.Shoot(sourceEntity, this, config.GetFloat("bulletSpeed", 0.0f), config.GetFloat("trajectory_offset",0.0f), targetPos, config.GetBool("useRaycast", true), false );
				}
			}
		}
	}
}
