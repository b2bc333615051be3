/*
 * Melee sequence: find an enemy, choose a weapon, require the target within meleeAttackRadius,
 * move via waypoints, wait a random prepare delay, attack, then wait a random recovery delay. It
 * asks to interrupt while the target stays within that radius.
 */
namespace SydaVio.Main.AI.Custom.Stomper
{
	using SydaVio.AI.Moving;
	using SydaVio.AI.Targeting;
    using SydaVio.AI.Timeout;
    using SydaVio.BTrees;
	using SydaVio.Main.AI.Interacting;
	using SydaVio.Components.Weapons;
	using UnityEngine;

	public class AI_StomperMeleeAttackSequnce : BTSequence
	{
		private WeaponManager weaponManager;

		public AI_StomperMeleeAttackSequnce(GameEntity entity) : base(entity, null)
		{
			this.weaponManager = this.entity.GetComponent<WeaponManager>();

			this.childNodes = new BTNode[]
			{ 
				new AI_GetEnemyTarget(entity),
				new AI_WeaponSelection(entity),
				new BTConditionalNode(entity, (baseEntity, node) =>
				{
					GameEntity target = node.parent.storage["target"] as GameEntity;

					if (target == null)
						return false;

					// This uses effective distance. With the default radius of 10, a target 9.5
					// away passes and one 10.5 away fails.
					float distance = baseEntity.GetEffectiveDistance(target.gameObject);

					return distance <= baseEntity.config.GetFloat("meleeAttackRadius", 10f);

				}),
				new AI_MoveToTargetWithWaypoints(entity),
				new AI_RandomTimeout(entity, this.GetRandomPrepareTimeout),
				new AI_AttackTarget(entity),
				new AI_RandomTimeout(entity, this.GetRandomAttackTimeout)
			};

			this.SetParentToChilds();
		}

		private float GetRandomPrepareTimeout()
		{
			// Unset limits give a delay between 0 and 1.
			return UnityEngine.Random.Range(this.weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), this.weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
		}

		private float GetRandomAttackTimeout()
		{
			return Random.Range(this.weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), this.weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
		}

		public override bool RequestInterrupt()
		{
			// This is the same radius test as the condition, but the target is read from the
			// parent's storage rather than from this sequence's storage.
			GameEntity target = parent.storage["target"] as GameEntity;

			if (target == null)
				return false;

			float distance = this.entity.GetEffectiveDistance(target.gameObject);

			return distance <= this.entity.config.GetFloat("meleeAttackRadius", 10f);
		}
	}
}
