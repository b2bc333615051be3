/*
 * On death completion, switches the entity's weapon to the one named by the "deathWeapon" config
 * key and sends that weapon's first damage block to every entity returned in its attack range.
 */
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem;
using SydaVio.Extensions;
using SydaVio.Services;
using UnityEngine;
using SydaVio.DamageSystem.Components;
using SydaVio.Main.Helpers;

namespace SydaVio.Components.Enemy
{
	public class AfterDeathExplosion : BaseComponent
	{
		private bool exploded = false;
		public void OnRespawnComplete(TimerResult result)
		{
			this.exploded = false;
		}

		public void OnDeathComplete()
		{
            // SetWeapon has to run first, because the next two lines read GetCurrent() and so take
            // the death weapon's damage and range.
            this.Entity.GetComponent<WeaponManager>().SetWeapon(this.Entity.config.GetString("deathWeapon", ""), null);
            DamageBlock data = this.Entity.GetComponent<WeaponManager>().GetCurrent().GetDamageBlock(0, false);
            GameEntity[] rangedEntities = DamageSenderHelper.GetRangedEntities(this.Entity, 360f, 2f, this.Entity.GetComponent<WeaponManager>().GetCurrent().GetAttackRange(0));
			foreach (GameEntity entity in rangedEntities) {
	            // The same damage block instance is passed to every target.
	            this.Entity.GetComponent<DamageProcessor>().SendDamage(entity, data, null);
            }
        }
	}
}
