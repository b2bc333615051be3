/*
 * Chains the boss's first jump attack as a sequence: find an enemy target, make the weapon named
 * by the "firstJumpWeapon" config current, check that the target is inside that weapon's radius,
 * apply the "jumpReload" cooldown, wait a random prepare time, play the "Jump1" jump, then wait a
 * random recovery time. The condition and both timeouts read the weapon from the cached
 * WeaponManager when they run. That way they see the weapon chosen by the earlier selection step,
 * not whichever weapon was current when the sequence was built.
 */
using System;
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.Components.Weapons;

namespace SydaVio.Main.AI.Custom.GnarkBoss.General
{
	public class AI_GnarkBossFirstJumpSequence : BTSequence 
	{
		private WeaponManager weaponManager;

		public AI_GnarkBossFirstJumpSequence(GameEntity entity) : base(entity) 
		{
			weaponManager = entity.GetComponent<WeaponManager>();
			childNodes = new BTNode[] 
			{
				new AI_GetEnemyTarget(entity),
				new AI_SelectWeapon(entity, entity.config.GetString("firstJumpWeapon", "")),
                new BTConditionalNode(entity, Condition),
                new AI_Reload(entity, entity.config.GetFloat("jumpReload", 0f)),
				new AI_RandomTimeout(entity, GetRandomPrepareTimeout),
				new AI_GnarkBossJump(entity, "Jump1"),
				new AI_RandomTimeout(entity, GetRandomAttackTimeout)
			};
			SetParentToChilds();
		}

		/// <summary>
		/// Passes only when a target is stored and the weapon's "radius" is greater than the
		/// distance to it. For example, radius 15 with the target at 12 passes; a missing radius
		/// reads as 0, so any positive distance fails.
		/// </summary>
		private bool Condition(GameEntity localEntity, BTNode node)
		{
			GameEntity target = storage["target"] as GameEntity;
			return target != null && weaponManager.GetCurrent().config.GetFloat("radius", 0f) > localEntity.GetSimpleDistance(target.gameObject);
		}

		private float GetRandomPrepareTimeout()
		{
			// Picks a float between the current weapon's min and max prepare timeouts; if both
			// keys are absent, the result is 0.
			return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f),
											weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 0f));
		}

		private float GetRandomAttackTimeout()
		{
			return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f),
											weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 0f));
		}

		public override bool RequestInterrupt()
		{
			// Asks to interrupt once the parent's stored reload time is older than its stored
			// timeout. For example, reloadTime 100, reloadTimeout 5 and game time 106 give 6 > 5,
			// which is true. Both values must be stored as floats for the casts to succeed.
			return parent.storage["reloadTime"] != null &&
				   parent.storage["reloadTimeout"]  != null &&
				   GameController.instance.gameTime - (float)parent.storage["reloadTime"] > (float)parent.storage["reloadTimeout"];
		}

		public override bool CanInterrupt()
		{
			return false;
		}
	}
}
