/*
 * Sequence for the jump attack. It finds an enemy, selects the RustyIronMechJump weapon, requires
 * the target to be inside that weapon's radius and applies the jumpReload cooldown. It then waits
 * a random prepare delay, runs AI_IronJump and waits a random recovery delay. It asks to interrupt
 * once its reload time has passed, and its CanInterrupt returns false.
 */
namespace SydaVio.Main.AI.Custom.RustyMech
{
	using SydaVio.AI.Moving;
	using SydaVio.AI.Targeting;
    using SydaVio.AI.Timeout;
    using SydaVio.BTrees;
	using SydaVio.Components.Weapons;
	using SydaVio.Core;
	using UnityEngine;

	public class AI_IronJumpSequnce : BTSequence
	{
		private WeaponManager weaponManager;

		public AI_IronJumpSequnce(GameEntity entity) : base(entity, null)
		{
			this.weaponManager = this.entity.GetComponent<WeaponManager>();

			this.childNodes = new BTNode[]
			{ 
				new AI_GetEnemyTarget(entity),
				new AI_SelectWeapon(entity, "RustyIronMechJump"),
				new BTConditionalNode(entity, this.Condition),
                new AI_Reload(entity, this.entity.config.GetFloat("jumpReload", 0f)),
				new AI_RandomTimeout(entity, this.GetRandomPrepareTimeout),
				new AI_IronJump(entity),
				new AI_RandomTimeout(entity, this.GetRandomAttackTimeout)
			};

			this.SetParentToChilds();
		}

		private bool Condition(GameEntity localEntity, BTNode node)
		{
			GameEntity target = storage["target"] as GameEntity;

			// This runs after the weapon selection, so GetCurrent returns the jump weapon. With
			// radius 8, a target 5 away passes and one 9 away fails.
			return target != null && this.weaponManager.GetCurrent().config.GetFloat("radius", 0) > localEntity.GetSimpleDistance(target.gameObject);
		}

		private float GetRandomPrepareTimeout()
		{
			return UnityEngine.Random.Range(this.weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), this.weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 0f));
		}

		private float GetRandomAttackTimeout()
		{
			return Random.Range(this.weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), this.weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 0f));
		}

		public override bool RequestInterrupt()
		{
			// The reload values are read from the parent's storage. With reloadTime 100,
			// reloadTimeout 5 and game time 105.5, this returns true.
			return this.parent.storage["reloadTime"] != null && this.parent.storage["reloadTimeout"] != null && GameController.instance.gameTime - (float)this.parent.storage["reloadTime"] > (float)this.parent.storage["reloadTimeout"];
		}

		public override bool CanInterrupt()
		{
			return false;
		}
	}
}
