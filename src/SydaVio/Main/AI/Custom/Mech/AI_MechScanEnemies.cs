/*
 * Scans once for a priority entity and adds it as a target if it is attackable and not invisible.
 * Visit then always reports failure, and it sleeps 0.5 seconds on every visit.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Entities.Player;
using SydaVio.Helpers;
using SydaVio.Components.ControlSystem;

namespace SydaVio.Main.AI.Custom.Mech
{
    public class AI_MechScanEnemies : BTNode
    {
        private CharacterEntity enemyEntity;

        public AI_MechScanEnemies(GameEntity entity)
            : base(entity)
        {
            enemyEntity = entity as CharacterEntity;
        }

        public override void Visit()
        {
            if (status == BTStatus.NODE_READY)
            {
                if (enemyEntity != null)
                {
                    GameEntity localTarget = enemyEntity.ScanPriorityEntity();
                    if (InteractionHelper.IsAttackable(localTarget, entity) && !InteractionHelper.IsInvisible(localTarget))
                    {
                        enemyEntity.AddTarget(localTarget);
                    }
                }

                status = BTStatus.NODE_FAILURE;
            }

            Sleep(0.5f);
        }

        public override bool RequestInterrupt()
        {
            // Unlike Visit, this counts any scan result, whether or not it is attackable or
            // visible.
            return enemyEntity.ScanPriorityEntity() != null;
        }
    }
}
