/*
 * Delivers an attack from one entity. Attack range, distance and cone come from a Weapon or a
 * config section, and any configured camera shake and ground-hit effects play. GetRangedEntities
 * then collects the targets, and each target gets a copy of the damage block through the
 * attacker's DamageProcessor. ShowDamageEffect places hit FX and notifies the target, and an
 * optional radius push then hits nearby entities not already struck. The bool result reports
 * whether any target in the cone was damaged, and a miss is also sent to the attacker as an
 * IncreaseMissCount message.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem;
using SydaVio.UI.FloatDamage;
using SydaVio.Entities.Camera;
using SydaVio.Helpers;
using SydaVio.DamageSystem.Components;

namespace SydaVio.Main.Helpers
{
	public static class DamageSenderHelper
	{
		/// <summary>
		/// Uses the section as the whole config with punch index 0, no weapon and no target filter;
		/// the hit result is discarded.
		/// </summary>
		public static void SendDamageSplash(GameEntity source, XmlSectionAccessor section)
		{
			SendDamageWeapon(source, 0, null,null, section, false, false);
		}

		/// <summary>
		/// Returns true without dealing damage when neither a weapon config nor config_any exists;
		/// a weapon's config takes precedence over config_any, and a missing or empty damageType
		/// becomes "physics".
		/// </summary>
		public static bool SendDamageWeapon(GameEntity sourceEntity, int punchIndex, Weapon weapon, GameEntity onlyForEntity = null, XmlSectionAccessor config_any = null, bool isImproved = false, bool showMiss = false)
		{
			var config = config_any;

			if (weapon != null)
			{
				config = weapon.config;
			}

			if (config == null)
			{
				return true;
			}

			var damageType = config.GetString("damageType", "physics");

			if (string.IsNullOrEmpty(damageType))
			{
				damageType = "physics";
			}

			bool result = false;

			result = SendDamageWeapon(damageType, sourceEntity, punchIndex, weapon, onlyForEntity, config_any, isImproved, showMiss);

			return result;
		}

		/// <summary>
		/// Negative range and distance mean "not set by the weapon" and are then read from the
		/// "range" and "distance" keys; the cone defaults to 45 unless the weapon supplies a
		/// sector.
		/// </summary>
		public static bool SendDamageWeapon(string damageType, GameEntity sourceEntity, int punchIndex, Weapon weapon, GameEntity onlyForEntity = null, XmlSectionAccessor config_any = null, bool isImproved = false, bool showMiss = false)
		{
			XmlSectionAccessor config = config_any;
			var attackRange = -1f;
			var attackDistance = -1f;
			var attackSector = 45f;

			if (weapon != null)
			{
				config = weapon.config;
				attackRange = weapon.GetAttackRange(punchIndex);
				attackDistance = weapon.GetAttackDistance(punchIndex);
				attackSector = weapon.GetSector(punchIndex, attackSector);
			}

			if (attackRange < 0f)
			{
				attackRange = config.GetFloat("range", 0f);
			}

			if (attackDistance < 0f)
			{
				attackDistance = config.GetFloat("distance", 0f);
			}

			var effects = config.GetStringArray("effect");

			// Entries of "effect" are indexed by punch and hold comma-separated tags, so effect_0
			// = "shakecamera,groundhit" triggers both blocks for punch 0.
			if (punchIndex < effects.Length && effects[punchIndex].Split(',').Contains("shakecamera"))
			{
				CameraEntity.mainCamera.SendMessage("Shake", SendMessageOptions.DontRequireReceiver);
			}

			if (punchIndex < effects.Length && effects[punchIndex].Split(',').Contains("groundhit"))
			{
				var direction = sourceEntity.transform.forward;
				// The point lies forward by distance plus groundhit_offset and sideways by
				// groundhit_offset_h: distance 2, offset 0.5 and side offset 0 give a point 2.5
				// units straight ahead.
				var groundPoint = direction * attackDistance + sourceEntity.transform.position + direction * config.GetFloat("groundhit_offset", 0f) + sourceEntity.transform.right * config.GetFloat("groundhit_offset_h", 0f);

				sourceEntity.gameObject.PlayGroundFX("FX_GroundHitRocks", groundPoint, -1f);
			}

			var hittedObjects = new List<GameObject>();
			var hittedEntities = GetRangedEntities(sourceEntity, attackSector, 1.0f, attackRange);

			if (showMiss)
			{
				// Misses are judged in a wider zone (sector + 20 and range + 2); enemies inside it
				// but outside the hit set get the MISS float text.
				var missedEntities = GetRangedEntities(sourceEntity, attackSector + 20f, 1.0f, attackRange + 2f);

				for (var i = 0; i < missedEntities.Length; i++)
				{
					if (missedEntities[i].CheckType("Enemy") && System.Array.IndexOf(hittedEntities, missedEntities[i]) < 0)
					{
						GameController.Service<FloatDamageController>().Show(missedEntities[i], missedEntities[i].cachedTransform.position + Vector3.up * (float)(missedEntities[i].height), Color.red, T._("_MISS_TEXT"));
					}
				}
			}

			bool isMissing = true;

			// Without a weapon, a temporary Weapon built from the config supplies the damage
			// block.
			var damageBlock = (weapon ?? new Weapon(config, sourceEntity)).GetDamageBlock(punchIndex, isImproved);
			if (hittedEntities.Length > 1)
			{
				// Rage is shared among all targets in the cone: rage 30 over 3 targets gives 10
				// each.
				damageBlock.rage = damageBlock.rage / hittedEntities.Length;
			}

			foreach (var entity in hittedEntities)
			{
				// True when this entity's GameObject has not been damaged yet, so repeated entries
				// for one object are hit only once.
				bool hitted = hittedObjects.All((GameObject key) => key != entity.gameObject);

				if ((onlyForEntity == null || onlyForEntity.gameObject == entity.gameObject) && hitted)
				{
					var damageFxs = config.GetStringArray("damageFx");

					// FX_SmokePuff is used whenever no non-empty damageFx entry exists for this
					// punch index.
					ShowDamageEffect(damageFxs == null || damageFxs.Length == 0  || damageFxs.Length <= punchIndex || string.IsNullOrEmpty(damageFxs[punchIndex]) ? "FX_SmokePuff" : damageFxs[punchIndex], sourceEntity, entity);

					// Each target gets its own clone, so changes made while processing one hit do
					// not leak into the shared block.
					sourceEntity.GetComponent<DamageProcessor>().SendDamage(entity, damageBlock.Clone());

					hittedObjects.Add(entity.gameObject);

					isMissing = false;
				}
			}

			// Adding the attacker here keeps the radius push from damaging the attacker itself.
			hittedObjects.Add(sourceEntity.gameObject);

			// The scaling happens after the cone targets got their clones, so only radius-push
			// targets see the reduced value; the same scaled block is passed to each of them.
			if (damageBlock.GetDamage(0).IsContainHangEffect("after_radius_push"))
			{
				var radiusEntities = RaycastHelper.GetEntitiesInRadius(sourceEntity.transform.position, config.GetFloat("after_radius_push_radius", 1f));

				damageBlock.GetDamage(0).damageValue *= config.GetFloat("after_radius_push_percent", 1f);

				for (var i = 0; i < radiusEntities.Length; i++)
				{
					if (!hittedObjects.Contains(radiusEntities[i].gameObject))
					{
						var damageFxs = config.GetStringArray("damageFx");

						ShowDamageEffect(damageFxs == null || damageFxs.Length == 0 || damageFxs.Length <= punchIndex || string.IsNullOrEmpty(damageFxs[punchIndex]) ? "FX_SmokePuff" : damageFxs[punchIndex], sourceEntity, radiusEntities[i]);

						sourceEntity.GetComponent<DamageProcessor>().SendDamage(radiusEntities[i], damageBlock);
					}
				}
			}

			// Only the cone pass decides a miss; radius-push hits do not count.
			if (isMissing)
			{
				sourceEntity.SendMessage("IncreaseMissCount", 1, SendMessageOptions.DontRequireReceiver);
			}

			return !isMissing;
		}

		/// <summary>
		/// The FX sits at two thirds of the shorter entity's height and is pulled toward the
		/// attacker by the target's radius: heights 1.8 and 1.2 give 0.8 up. The target's own
		/// damageFx plays first, then fxName, and both are spawned on the attacker's GameObject.
		/// </summary>
		public static void ShowDamageEffect(string fxName, GameEntity sourceEntity, GameEntity target)
		{
			var fxPosition = target.transform.position + Vector3.up * Mathf.Min(sourceEntity.height, target.height) * 2f / 3f;
			var fxDirection = (sourceEntity.transform.position - target.transform.position).normalized;

			fxPosition += fxDirection * target.radius;

			var targetFxName = target.config.GetString("damageFx", "");

			if (!string.IsNullOrEmpty(targetFxName))
			{
				sourceEntity.gameObject.PlayFX(targetFxName, fxPosition, -1f);
			}

			if (!string.IsNullOrEmpty(fxName))
			{
				sourceEntity.gameObject.PlayFX(fxName, fxPosition, -1f);
			}

			target.SendMessage("OnHit", sourceEntity, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// A radius query of range * 2 gathers candidates; the attacker and non-attackable entities
		/// are dropped, the effective distance must be at most range * mul, and HitHelper checks
		/// the cone. For example, range 3 queries radius 6, then keeps only candidates within 3
		/// when mul is 1.
		/// </summary>
		public static GameEntity[] GetRangedEntities(GameEntity sourceEntity, float rangeAngle, float mul, float range)
		{
			var entities = RaycastHelper.GetEntitiesInRadius(sourceEntity.transform.position, range * 2f);
			var results = new List<GameEntity>();

			foreach (var entity in entities)
			{
				if (entity.gameObject != sourceEntity.gameObject && InteractionHelper.IsAttackable(entity, sourceEntity))
				{
					if (entity.GetEffectiveDistance(sourceEntity.gameObject) <= range * mul)
					{
						if (HitHelper.CheckHitEntity(sourceEntity, entity, rangeAngle, -1f, 10))
						{
							results.Add(entity);
						}
					}
				}
			}

			return results.ToArray();
		}

		/// <summary>
		/// Works like the overload above but measures from an arbitrary position and direction;
		/// sourceEntity is still excluded and still decides attackability.
		/// </summary>
		public static GameEntity[] GetRangedEntities(GameEntity sourceEntity, Vector3 position, Vector3 direction, float rangeAngle, float mul, float range)
		{
			var entities = RaycastHelper.GetEntitiesInRadius(position, range * 2f);
			var results = new List<GameEntity>();

			foreach (var entity in entities)
			{
				if (entity.gameObject != sourceEntity.gameObject && InteractionHelper.IsAttackable(entity, sourceEntity))
				{
					if (entity.GetEffectiveDistanceToVec(position) <= range * mul)
					{
						if (HitHelper.CheckHitEntity(position, direction, entity, rangeAngle, -1f, 10))
						{
							results.Add(entity);
						}
					}
				}
			}

			return results.ToArray();
		}
	}
}
