/*
 * Script node that kills the entity held in its "Entity" meta when that entity is an EnemyEntity.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class KillEntityAction: ScriptNode
    {
        public override void Do()
        {

            var currentEntity = GetMeta("Entity") as GameEntity;
            if(currentEntity != null)
            {
                // Other entity types and a missing meta value are ignored.
                if(currentEntity is EnemyEntity)
                {
                    (currentEntity as EnemyEntity).Kill();    
                }                
            }
        }
    }
}
