/*
 * Gates the boss attack behind a target check and then runs AI_GnarkBossAttack. The conditional
 * child and RequestInterrupt both call the same Condition, so they always agree on whether the
 * entity is an EnemyEntity with a target.
 */
using SydaVio.BTrees;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossAttackSequence : BTSequence
    {
        public AI_GnarkBossAttackSequence(GameEntity entity) : base(entity)
        {
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, AttackCondition),
                new AI_GnarkBossAttack(entity)
            };

            SetParentToChilds();
        }

        /// <summary>
        /// Adapts Condition to the two-argument delegate that BTConditionalNode expects. The node
        /// argument is ignored.
        /// </summary>
        private bool AttackCondition(GameEntity localEntity, BTNode node)
        {
            return Condition(localEntity);
        }

        public override bool RequestInterrupt()
        {
            return Condition(entity);
        }

        private bool Condition(GameEntity localEntity)
        {
            EnemyEntity enemyEntity = localEntity as EnemyEntity;
            return enemyEntity != null && enemyEntity.IsHaveTarget();
        }
    }
}
