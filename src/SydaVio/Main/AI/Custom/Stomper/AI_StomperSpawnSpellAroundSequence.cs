/*
 * Spawn-around spell sequence. It finds an enemy, selects the StomperBombsSpellAround weapon,
 * requires BafHealth to be false and applies the bombSpellReload3 cooldown. It then moves to the
 * target, waits a random prepare delay, casts the spell and waits a random recovery delay. It asks
 * to interrupt once its reload time has passed while BafHealth is false.
 */
namespace SydaVio.Main.AI.Custom.Stomper
{
	using SydaVio.AI.Moving;
	using SydaVio.AI.Targeting;
	using SydaVio.AI.Timeout;
	using SydaVio.BTrees;
	using SydaVio.Components.Character;
	using SydaVio.Components.Weapons;
	using SydaVio.Core;
	using UnityEngine;

	public class AI_StomperSpawnSpellAroundSequence : BTSequence
	{
		private WeaponManager weaponManager;
		private HealthComponent healthComponent;

		public AI_StomperSpawnSpellAroundSequence(GameEntity entity) : base(entity, null)
		{
			this.weaponManager = this.entity.GetComponent<WeaponManager>();
			this.healthComponent = this.entity.GetComponent<HealthComponent>();

			this.childNodes = new BTNode[]
			{ 
				new AI_GetEnemyTarget(entity),
				new AI_SelectWeapon(entity, "StomperBombsSpellAround"),
				new BTConditionalNode(entity, this.Condition),
				new AI_Reload(entity, this.entity.config.GetFloat("bombSpellReload3", 0f)),
				new AI_MoveToTarget(entity),
				new AI_RandomTimeout(entity, this.GetRandomPrepareTimeout),
				new AI_StomperSpawnSpellAroundNode(entity),
				new AI_RandomTimeout(entity, this.GetRandomAttackTimeout)
			};

			this.SetParentToChilds();
		}

		private bool Condition(GameEntity entity, BTNode node)
		{
			// This check comes before the reload node, so a true BafHealth stops the sequence
			// ahead of the cooldown, the move and the cast.
			return !this.healthComponent.BafHealth;
		}

		private float GetRandomPrepareTimeout()
		{
			return UnityEngine.Random.Range(this.weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), this.weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
		}

		private float GetRandomAttackTimeout()
		{
			return Random.Range(this.weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), this.weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
		}

		public override bool RequestInterrupt()
		{
			// The reload values come from the parent's storage. With reloadTime 40, reloadTimeout
			// 8 and game time 49, this is true unless BafHealth is set.
			return parent.storage["reloadTime"] != null && parent.storage["reloadTimeout"] != null && GameController.instance.gameTime - (float)parent.storage["reloadTime"] > (float)parent.storage["reloadTimeout"] && !this.healthComponent.BafHealth;
		}
	}
}
