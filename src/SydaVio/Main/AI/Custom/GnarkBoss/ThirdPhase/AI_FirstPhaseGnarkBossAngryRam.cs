/*
 * A ram sequence: find an enemy, arm the angryRamWeapon, check the ram budget, play the wind-up
 * animation facing the target, run at it, then spend one ram. The budget is
 * GnarkBossEntity.ramCount. On any other entity the check always passes and nothing is counted.
 */
using SydaVio.AI.Custom.Horner;
using SydaVio.AI.Targeting;
using SydaVio.BTrees;
using SydaVio.Entities.Enemies;

namespace SydaVio.Main.AI.Custom.GnarkBoss.ThirdPhase
{
    public class AI_FirstPhaseGnarkBossAngryRam : BTSequence
    {
        private readonly GnarkBossEntity gnarkBossEntity;

        public AI_FirstPhaseGnarkBossAngryRam(GameEntity entity) : base(entity)
        {
            gnarkBossEntity = entity as GnarkBossEntity;
            childNodes = new BTNode[]
            {
                new AI_GetEnemyTarget(entity),
                new AI_SelectWeapon(entity, entity.config.GetString("angryRamWeapon", "")),
                new BTConditionalNode(entity, (gameEntity, node) => gnarkBossEntity == null || gnarkBossEntity.ramCount > 0),
                new AI_PlayAnimationStateAndLookAtTarget(entity, entity.config.GetString("angryRamAnimation", "PrepareRun")),
                new AI_RunToTarget(entity),
                new BTConditionalNode(entity, OnRamDone)
            };

            SetParentToChilds();
        }

        private bool OnRamDone(GameEntity gameEntity, BTNode node)
        {
            if (gnarkBossEntity != null)
            {
                // This node sits after the run, so only a ram that gets that far uses up the
                // count: with ramCount 2, two completed rams leave 0 and the gate's condition
                // turns false.
                gnarkBossEntity.ramCount--;
            }
            return true;
        }

        public override bool CanInterrupt()
        {
            return false;
        }
    }
}
