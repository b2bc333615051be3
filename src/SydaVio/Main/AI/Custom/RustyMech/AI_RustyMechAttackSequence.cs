/*
 * Basic attack sequence: find an enemy, move to it, choose a weapon, wait a random prepare delay,
 * run AI_RustyMechAttack, then wait a random recovery delay. It asks to interrupt whenever the
 * entity has a target, and its CanInterrupt returns false.
 */
namespace SydaVio.Main.AI.Custom.RustyMech 
{
	using SydaVio.AI.Moving;
	using SydaVio.AI.Targeting;
    using SydaVio.AI.Timeout;
    using SydaVio.BTrees;
	using SydaVio.Components.Weapons;
	using SydaVio.Main.AI.Interacting;
	using UnityEngine;

	public class AI_RustyMechAttackSequence : BTSequence
	{
		private WeaponManager weaponManager;

		public AI_RustyMechAttackSequence(GameEntity entity) : base(entity, null)
		{
			this.weaponManager = this.entity.GetComponent<WeaponManager>();

			this.childNodes = new BTNode[]
			{ 
				new AI_GetEnemyTarget(entity),
				new AI_MoveToTarget(entity),
				new AI_WeaponSelection(entity),
				new AI_RandomTimeout(entity, this.GetRandomPrepareTimeout),
				new AI_RustyMechAttack(entity),
				new AI_RandomTimeout(entity, this.GetRandomAttackTimeout)
			};

			this.SetParentToChilds();
		}

		public override bool RequestInterrupt()
		{
			return this.entity.IsHaveTarget();
		}
		
		private float GetRandomPrepareTimeout()
		{
			// The delays come from the current weapon's config. Unset limits give a range of 0 to
			// 1, and Unity's float Random.Range includes both ends.
			return UnityEngine.Random.Range(this.weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), this.weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
		}

		private float GetRandomAttackTimeout()
		{
			return Random.Range(this.weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), this.weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
		}

		public override bool CanInterrupt()
		{
			return false;
		}
	}
}
