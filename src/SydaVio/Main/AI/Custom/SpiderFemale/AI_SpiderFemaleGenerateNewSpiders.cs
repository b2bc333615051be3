/*
 * Spawns spiders when the entity has lost enough health since the last cast and has a priority
 * enemy. Each spawn-place entity within castRadius gets a castChance roll. Each successful roll
 * spawns a SpiderEntity or SpiderShooterEntity there, aimed at the same enemy and marked
 * non-respawnable. The health baseline is reset only after a cast that found spawn places.
 */
namespace SydaVio.Main.AI.Custom.SpiderFemale
{
	using SydaVio.BTrees;
	using SydaVio.Components.Character;
	using SydaVio.Entities.Enemies;
	using SydaVio.Helpers;
	using SydaVio.Main.Helpers;
    using UnityEngine;

	public class AI_SpiderFemaleGenerateNewSpiders : BTNode
	{
		private EntityConfig config;
		private HealthComponent healthComponent;
		private float oldAmount;
		private float percent;
		public AI_SpiderFemaleGenerateNewSpiders(GameEntity entity) : base(entity, null)
		{
			this.config = entity.config;
			this.healthComponent = entity.GetComponent<HealthComponent>();

			this.oldAmount = this.healthComponent.Amount;
			// The threshold is in health points: MaxAmount 500 with hpCastPercent 20 gives 100.
			this.percent = this.healthComponent.MaxAmount / 100f * config.GetFloat("hpCastPercent", 0f);
		}

		public override void Visit()
		{
			if (this.status == BTStatus.NODE_READY)
			{
				// With a baseline of 500 and current health of 430, the loss of 70 is below 100,
				// so the node fails.
				if (this.oldAmount - this.healthComponent.Amount < this.percent || this.entity.GetPriorityEnemy() == null)
				{
					this.status = BTStatus.NODE_FAILURE;
				}
				else
				{
					var targets = RaycastHelper.GetEntitiesInRadiusByTypes(this.entity.transform.position, this.config.GetStringArray("spiderRespaunPlace"), this.config.GetFloat("castRadius", 20));

					if (targets == null || targets.Length == 0)
					{
						this.status = BTStatus.NODE_FAILURE;
					}
					else
					{
						for (int i = 0; i < targets.Length; i++)
						{
							if (MathfHelper.Chance(this.config.GetFloat("castChance", 0f)))
							{
                                // A successful castSpiderTypeChance roll picks SpiderEntity;
                                // otherwise SpiderShooterEntity is used.
                                string templateType = MathfHelper.Chance(this.config.GetFloat("castSpiderTypeChance", 0f)) ? "SpiderEntity" : "SpiderShooterEntity";
								var entityC = EntityFactory.CreateInWorld(templateType, targets[i].transform.position, null, false, null) as EnemyEntity;
								if (entityC != null)
								{
									entityC.AddTarget(this.entity.GetPriorityEnemy());
									entityC.isRespawnable = false;
								}
							}
						}

						this.oldAmount = this.healthComponent.Amount;

						this.status = BTStatus.NODE_SUCCESS;
					}
				}
			}
		}

		public override bool RequestInterrupt()
		{
			var enemy = this.entity as EnemyEntity;

			// Only an EnemyEntity asks to interrupt, and only once the loss is strictly above the
			// threshold.
			return enemy != null && (this.oldAmount - this.healthComponent.Amount > this.percent && enemy.GetPriorityEnemy() != null);
		}
	}
}
