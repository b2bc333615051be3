/*
 * Protect spell sequence. After finding an enemy, it passes only when the health percent has
 * fallen by protectSpellPercent since the last pass. It then applies the spellReload cooldown and
 * plays ProtectSpell, whose end callback adds a health buff. It asks to interrupt once its reload
 * time has passed.
 */
namespace SydaVio.Main.AI.Custom.Stomper
{
	using SydaVio.AI.Targeting;
	using SydaVio.AI.Timeout;
	using SydaVio.BTrees;
	using SydaVio.Components.Character;
	using SydaVio.Core;
	using SydaVio.Main.AI.Custom.GnarkBoss;
	using UnityEngine;

	public class AI_StomperCastProtectSpell : BTSequence
	{
		private HealthComponent healthComponent;


		private float oldPercentAmount;
		public AI_StomperCastProtectSpell(GameEntity entity) : base(entity, null)
		{
			this.healthComponent = entity.GetComponent<HealthComponent>();
			this.oldPercentAmount = this.healthComponent.GetPercentAmount();
			this.childNodes = new BTNode[]
			{
				new AI_GetEnemyTarget(entity),
				new BTConditionalNode(entity, this.CheckHealth),
				new AI_Reload(entity, entity.config.GetFloat("spellReload", 5)),
				new AI_ShowAnimation(entity, "ProtectSpell", this.OnEndAnimationCallback, "spellEnable"),
			};
			this.SetParentToChilds();
		}

		private bool CheckHealth(GameEntity entity, BTNode node)
		{
			// With a baseline of 0.8, a current value of 0.68 and the default 0.1, the drop of
			// 0.12 passes and 0.68 becomes the new baseline.
			if (this.oldPercentAmount - this.healthComponent.GetPercentAmount() >= entity.config.GetFloat("protectSpellPercent", 0.1f))
			{
				this.oldPercentAmount = this.healthComponent.GetPercentAmount();
				return true;
			}

			return false;
		}

		public override bool RequestInterrupt()
		{
			return this.parent.storage["reloadTime"] != null && this.parent.storage["reloadTimeout"] != null && GameController.instance.gameTime - (float)this.parent.storage["reloadTime"] > (float)this.parent.storage["reloadTimeout"];
		}

		private void OnEndAnimationCallback()
		{
			float timeout = this.entity.config.GetFloat("action_timeout", 0f);
			float health = this.entity.config.GetFloat("health", 0f);
			// The buff amount is the entity config's health value and the second argument is its
			// action_timeout; both default to 0.
			this.entity.GetComponent<HealthComponent>().AddBufAmount(health, timeout, null);
		}
	}
}
