/*
 * Records, per enemy, which sources of player-character damage have hit it and whether it has hit
 * a character itself. OnDamageReceive handles only damage whose source is a CharacterEntity. It
 * adds each new mech type, weapon name, weapon tag, damage type, subtype and punch kind once, and
 * sums the rounded resistance damage. It also reports effect and damage events to the achievement
 * service. OnRespawnComplete clears everything, and OnLoad calls it, so loaded or respawned
 * enemies start with empty statistics.
 */
using System.Collections.Generic;
using SydaVio.Achievements;
using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.Entities.Player;
using UnityEngine;
using SydaVio.Components;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Main.Components.Enemy
{
	public class StatisticComponent : BaseComponent
	{
		public bool i_hit_player = false;

		/// <summary>
		/// The *_used_on_me lists act as sets: each value is added at most once, in the order it
		/// was first seen.
		/// </summary>
		public List<string> weapons_used_on_me = new List<string>();
		public List<string> damagetypes_used_on_me = new List<string>();
		public List<string> damagesubtypes_used_on_me = new List<string>();
		public List<string> weapontags_used_on_me = new List<string>();
		public List<string> punchtypes_used_on_me = new List<string>();
		public List<string> mechtypes_used_on_me = new List<string>();

		public int damagereceived = 0;

		public void OnDamageSended(DamageBlock damageBlock)
		{
			if (damageBlock.targetEntity is CharacterEntity)
			{
				// Set when this enemy damages any CharacterEntity, and cleared only by
				// OnRespawnComplete.
				i_hit_player = true;
			}
		}

		public override void OnLoad(SpaceStorage storage)
		{
			base.OnLoad(storage);
			OnRespawnComplete();
		}

		public void OnDamageReceive(DamageBlock damageBlock)
		{
			if (damageBlock.sourceEntity is CharacterEntity)
			{
				var f = (damageBlock.sourceEntity as CharacterEntity);

				var mechtype = f.GetMechType();
				if (mechtype != string.Empty)
				{
					if (mechtypes_used_on_me.IndexOf(mechtype) < 0)
					{
						mechtypes_used_on_me.Add(mechtype);
					}
				}
				
				if (damageBlock.sourceWeapon != null)
				{
					var weapon_name = damageBlock.sourceWeapon.Name;
					if (weapons_used_on_me.IndexOf(weapon_name) < 0)
					{
						weapons_used_on_me.Add(weapon_name);
					}

					var tags = damageBlock.sourceWeapon.GetTags();
					for (int i = 0; i < tags.Length; i++)
					{
						if (weapontags_used_on_me.IndexOf(tags[i]) < 0)
						{
							weapontags_used_on_me.Add(tags[i]);
						}
					}
				}

				for (int i = 0; i < damageBlock.GetDamageCount(); i++)
				{
					Damage damage = damageBlock.GetDamage(i);
					// Only parts with positive resistance damage count toward the total and the
					// type, subtype and punch lists.
					if (damage.GetResistanceDamage() > 0f)
					{
						// Each part is rounded separately before summing, so two parts of 2.4 add
						// 2 + 2 = 4, not 5.
						damagereceived += Mathf.RoundToInt(damage.GetResistanceDamage());

						if (damagetypes_used_on_me.IndexOf(damage.damageType) < 0)
						{
							damagetypes_used_on_me.Add(damage.damageType);
						}

						if (damagesubtypes_used_on_me.IndexOf(damage.damageSubType.ToString()) < 0)
						{
							damagesubtypes_used_on_me.Add(damage.damageSubType.ToString());
						}

						string punch = damage.isStrong ? "strong" : "normal";
						if (punchtypes_used_on_me.IndexOf(punch) < 0)
						{
							punchtypes_used_on_me.Add(punch);
						}
					}
				}
				
				// Weapon tags fall back to an empty array so ENEMY_DAMAGED can still be sent when
				// the block has no source weapon.
				var weaponTags = damageBlock.sourceWeapon != null ? damageBlock.sourceWeapon.GetTags() : new string[0];
				for (int i = 0; i < damageBlock.GetDamageCount(); i++)
				{
					// Parts flagged ignorePasses send no achievement events, although the loop
					// above has already counted them in the statistics.
					if (!damageBlock.GetDamage(i).ignorePasses)
					{
						Damage damage = damageBlock.GetDamage(i);
						foreach (string hangEffect in damage.hangEffects)
						{
							if (!damage.IsEffectDisabled(hangEffect))
							{
								// One ENEMY_RECEIVE_EFFECT event is sent per hang effect that the
								// damage does not disable, carrying the enemy's name and the
								// effect.
								GameController.Service<AchievementService>().ProcessEvent("ENEMY_RECEIVE_EFFECT", new object[] { Entity.name, hangEffect });
							}
						}

						if (damage.GetResistanceDamage() > 0f)
						{
							GameController.Service<AchievementService>().ProcessEvent("ENEMY_DAMAGED", new object[] { weaponTags, damage.damageSubType.ToString() });
						}
					}
				}
			}
		}

		public void OnRespawnComplete()
		{
			i_hit_player = false;
			weapons_used_on_me.Clear();
			weapontags_used_on_me.Clear();
			damagetypes_used_on_me.Clear();
			damagesubtypes_used_on_me.Clear();
			punchtypes_used_on_me.Clear();
			mechtypes_used_on_me.Clear();
			damagereceived = 0;
		}
	}
}
