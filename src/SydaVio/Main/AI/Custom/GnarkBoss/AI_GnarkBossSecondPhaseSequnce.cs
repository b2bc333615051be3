/*
 * Gates the second-phase selector on the boss's health percentage. The conditional child and
 * RequestInterrupt both call Condition, which reads the HealthComponent cached at construction.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Main.AI.Custom.GnarkBoss;
using SydaVio.Main.AI.Custom.GnarkBoss.SecondPhase;
using SydaVio.Entities.Enemies;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.Main.AI.Custom.GnarkBoss.General;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Helpers;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossSecondPhaseSequnce : BTSequence
    {
        private HealthComponent healthComponent;

        public AI_GnarkBossSecondPhaseSequnce(GameEntity entity)
            : base(entity)
        {
            healthComponent = entity.GetComponent<HealthComponent>();
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, SecondPhaseCondition),
                new AI_GnarkBossSecondPhaseSelector(entity)
              
            };

            SetParentToChilds();
        }

        private bool SecondPhaseCondition(BaseEntity entity, BTNode node)
        {
            return Condition();   
        }

        public override bool RequestInterrupt() 
        {
            return Condition();
        }

        private bool Condition()
        {
            // The percentage must be strictly below firstPhaseHealthBound and strictly above 0, so
            // a boss at zero health never enters this phase. With the default bound of 0, both
            // tests cannot hold at once, and the second phase is never chosen.
            return healthComponent.GetPercentAmount() < entity.config.GetFloat("firstPhaseHealthBound", 0.0f) && healthComponent.GetPercentAmount() > 0f;
        }
    }
}
