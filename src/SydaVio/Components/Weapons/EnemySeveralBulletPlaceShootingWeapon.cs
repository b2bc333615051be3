/*
 * Fires one bullet from each named point in bullet_place. For every entry it spawns the bulletName
 * entity at that child's position, or at the world origin when the child is not found. It then
 * shoots the bullet's EnemySimpleBullet with the configured speed and timeout and onlyForEntity as
 * its target.
 */
using System.Collections;

using UnityEngine;

using SydaVio.Entities;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;

namespace SydaVio.Components.Weapons
{
	public class EnemySeveralBulletPlaceShootingWeapon : EnemyShootingWeapon
	{
		#region constructors
		
		public EnemySeveralBulletPlaceShootingWeapon(XmlSectionAccessor config, GameEntity entity) : base(config,entity)
		{
		}
		
		public EnemySeveralBulletPlaceShootingWeapon(XmlSectionAccessor config, GameEntity entity, Hashtable data) : base(config,entity,data)
		{
		}
		
		#endregion
		
		public override void CreateBullet(GameEntity onlyForEntity)
		{
			string[] places = config.GetStringArray("bullet_place");
			for( int i = 0; i < places.Length; i ++ )
			{
				Transform trt = sourceEntity.transform.FindTransformByName( places[i] );
				string bulletName = config.GetString("bulletName","");
				// An empty bullet_place array fires nothing, and a failed spawn or a spawn lacking
				// EnemySimpleBullet is skipped.
				BaseEntity bullet = EntityFactory.Create(bulletName, (trt != null)?trt.position:new Vector3(0,0,0),true);
                if (bullet != null)
                {
                    EnemySimpleBullet usual = bullet.GetComponent<EnemySimpleBullet>();
                    if (usual != null)
                    {
                        usual.Shoot(sourceEntity, onlyForEntity, this, config.GetFloat("bulletSpeed", 0.0f), config.GetFloat("bulletTimeout", 0.0f), false);
                    }
                }
			}
		}
	}
}
