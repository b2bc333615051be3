/*
 * Runs the mech scan only while the entity's PlayerController has aiFollowMode on and a scan finds
 * a priority entity.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Entities.Player;
using SydaVio.Components.ControlSystem;

namespace SydaVio.Main.AI.Custom.Mech
{
    public class AI_ScanEnemiesSequence : BTSequence
    {
        public AI_ScanEnemiesSequence(GameEntity entity)
            : base(entity)
        {
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, Check),
                new AI_MechScanEnemies(entity),
            };

            SetParentToChilds();
        }

        private bool Check(global::BaseEntity entity, BTNode node)
        {
            // The PlayerController comes from the delegate's entity argument, while
            // RequestInterrupt casts the node's own entity to CharacterEntity.
            return entity.GetComponent<PlayerController>().aiFollowMode && RequestInterrupt();
        }

        public override bool RequestInterrupt()
        {
            return (entity as CharacterEntity).ScanPriorityEntity() != null;
        }
    }
}
