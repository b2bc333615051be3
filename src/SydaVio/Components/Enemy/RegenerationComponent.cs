/*
 * Heals an enemy that has no target. OnLoad turns "healthPercentRegeneration", a fraction of max
 * health, into a fixed heal amount and reads the step interval. OnUpdate counts down and heals
 * that amount at each step, showing the gain as floating text.
 */
using System;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Services;

namespace SydaVio.Components.Enemy
{
    public class RegenerationComponent : BaseComponent
    {

		private HealthComponent healthComponent;

		private EnemyEntity enemyEntity;

		private float regenerationHealthValue;

		public override void OnLoad(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
		{
			base.OnLoad(storage);

			this.healthComponent = this.GetComponent<HealthComponent>();
			this.enemyEntity = this.Entity as EnemyEntity;
			if(this.healthComponent != null) 
			{
				float percent = this.Entity.config.GetFloat("healthPercentRegeneration", 0.1f);
				// Example: MaxAmount 200 with the default 0.1 gives 20 hp per step. The amount is
				// fixed at load, so later changes to max health don't affect it.
				this.regenerationHealthValue = (this.healthComponent.MaxAmount * percent);
                this.timeout = this.Entity.config.GetFloat("timeStepRegeneration", 1.0f);
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
            // Skips non-enemies, entities holding a target, a near-zero heal amount, and health
            // within 0.01 of max. A missing HealthComponent leaves the amount at 0, so the third
            // test returns before healthComponent is used.
            if (this.enemyEntity == null || this.enemyEntity.IsHaveTarget() || Math.Abs(this.regenerationHealthValue) < 0.0001f || Math.Abs(this.healthComponent.MaxAmount - this.healthComponent.Amount) < 0.01f)
			{
				return;
			}

			this.timeout -= UnityEngine.Time.deltaTime;
			if (this.timeout < 0) 
			{
				// The interval is re-read from config at every step.
				this.timeout = this.Entity.config.GetFloat("timeStepRegeneration", 1.0f);
				this.healthComponent.Increase(this.regenerationHealthValue);
				GameController.Service<TextOverCharacterService>().Show(this.Entity, "+" + this.regenerationHealthValue.ToString() + " hp", 0.5f);		
			}
		}

		private float timeout = 0;
    }
}
