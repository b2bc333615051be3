/*
 * Chooses the boss's attack branch from two children: the second-phase sequence is listed before
 * the first-phase selector. RequestInterrupt reports true only when the entity is an EnemyEntity
 * that has a target.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Entities.Enemies;
using SydaVio.Components.ControlSystem;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossAttack : BTRequestSelector
    {
        public AI_GnarkBossAttack(GameEntity entity)
            : base(entity)
        {
            childNodes = new BTNode[]
            {
                new AI_GnarkBossSecondPhaseSequnce(entity),
                new AI_GnarkBossFirstPhaseSelector(entity)
            };

            SetParentToChilds();
        }

        public override bool RequestInterrupt()
        {
            // The as-cast yields null for any entity that is not an EnemyEntity, so the request is
            // false instead of throwing.
            EnemyEntity enemyEntity = entity as EnemyEntity;
            return enemyEntity != null && enemyEntity.IsHaveTarget();
        }
    }
}
