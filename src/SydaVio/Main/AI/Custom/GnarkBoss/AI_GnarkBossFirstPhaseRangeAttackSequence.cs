/*
 * Enters the first-phase range branch only when the priority enemy is farther away than
 * gnarkBossRangeDistance. The conditional child and RequestInterrupt share the same Condition.
 */
using SydaVio.BTrees;
using SydaVio.Entities.Player;
using SydaVio.Main.AI.Custom.GnarkBoss.FirstPhase;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossFirstPhaseRangeAttackSequence : BTSequence
    {
        public AI_GnarkBossFirstPhaseRangeAttackSequence(GameEntity entity)
            : base(entity)
        {
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, RangeAttackConditionNode),
                new AI_GnarkBossFirstPhaseAttackSelector(entity),
            };

            SetParentToChilds();
        }

        private bool RangeAttackConditionNode(GameEntity localEntity, BTNode node)
        {
            return Condition(localEntity); 
        }

        public override bool RequestInterrupt()
        {
            return Condition(entity); 
        }

        private bool Condition(GameEntity localEntity)
        {
            // No priority enemy means no range attack. Example with the default of 10: an enemy 12
            // units away passes, while one at exactly 10 or nearer fails, because the comparison
            // is strict.
            if (entity.GetPriorityEnemy() == null) return false;
            float distance = localEntity.GetSimpleDistance(entity.GetPriorityEnemy().gameObject);
            return distance > localEntity.config.GetFloat("gnarkBossRangeDistance", 10.0f);
        }
    }
}
