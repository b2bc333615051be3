/*
 * Base for named effects applied the moment a damage is dealt. Damage calls the four empty Pass
 * hooks, which subclasses override. Chance decides whether the effect survives the chancing pass,
 * and settings come from the effect's "damageeffects" section, which the weapon can override.
 */
using System;
using UnityEngine;
using SydaVio.Components.Weapons;
using SydaVio.Entities;
using SydaVio.Helpers;

namespace SydaVio.DamageSystem
{
	public class InstantDamageEffect
	{
		/// <summary>
		/// Set by Damage.AddInstantEffectOnce. GetString and GetFloat read it, so it must be bound
		/// first.
		/// </summary>
		Damage damage;
		string name;

		public InstantDamageEffect(string name)
		{
			this.name = name;
		}

		public void SetDamage(Damage damage)
		{
			this.damage = damage;
		}

		public virtual void PassPreSend(Damage damage) { }
		public virtual void PassSend(Damage damage) { }
		public virtual void PassPreReceive(Damage damage) { }
		public virtual void PassReceive(Damage damage) { }


		public bool TypeEquals(object obj)
		{
			if (obj == null) {
				return false;
			}
			
			// Only exact runtime types match, so a subclass instance does not match its base.
			return (obj.GetType () == GetType ());
		}


		public virtual string GetName()
		{
			return name;
		}

		public string GetString(string key, string def = "")
		{
			string baseRes = ConfigDatabase.instance.GetSection ("damageeffects", name).GetString (key, def);

			if (damage.parentBlock != null && damage.parentBlock.GetSourceWeapon () != null) {
				// Weapon keys are prefixed with the effect name, so "burn_duration" overrides
				// "duration" for an effect named burn.
				return damage.parentBlock.GetSourceWeapon ().config.GetString (name + "_" + key, baseRes);
			}

			return baseRes;
		}

		public float GetFloat(string key, float def = 0)
		{
			float baseRes = ConfigDatabase.instance.GetSection ("damageeffects", name).GetFloat (key, def);
			
			if (damage.parentBlock != null && damage.parentBlock.GetSourceWeapon () != null) {
				return damage.parentBlock.GetSourceWeapon ().config.GetFloat (name + "_" + key, baseRes);
			}
			
			return baseRes;
		}

		public virtual bool Chance(Damage damage)
		{
			// Uses the damage passed in, not the bound one, and adds the chance bonuses to the
			// base config chance.
			return MathfHelper.Chance(	damage.GetSummaryFloat(name + "_chance") + 
			                         	damage.GetSummaryFloat(name + "_" + damage.damageSubType.ToString().ToLower() + "_chance") +
			                         	damage.GetSummaryFloat(name + "_" + damage.damageType.ToLower() + "_chance") +
			                         	damage.GetSummaryFloat(name + "_" + damage.damageType.ToLower() + damage.damageSubType.ToString().ToLower() + "_chance") +
			                         	ConfigDatabase.instance.GetSection("damageeffects", name).GetFloat("chance", 0)
			                        );
		}
	}
}
