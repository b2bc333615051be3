/*
 * Script node that makes the loaded enemy named by "guid" drop its targets through its
 * relationship.
 */
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class DropEnemyTargets: QuestPackNode
    {
        public override void Do()
        {
            string guid = this.GetValueMeta("guid") as string;
            
            if(GameController.instance.streamController.IsGuidLoaded(guid))
            {
                var enemyEntity =  GameController.instance.streamController.GetObjectByGUID(guid).GetComponent<EnemyEntity>();
                // Objects without an EnemyEntity component are skipped, and GUIDs that are not
                // loaded are never looked up.
                if(enemyEntity!=null)
                {
                    enemyEntity.relationship.DropTargets();
                }
            }
        }
    }
}
