/*
 * Script node that removes the object named by "guid" from the world. A loaded entity first
 * unlocks any path held by its PathLocker and is then destroyed. An unloaded one has its stream
 * storage removed. In both cases the quest tracking cache is reset afterwards.
 */
using GoliathScriptMachine;
using SydaVio.Components.Nature;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.QuestSystem;
using SydaVio.Zentevel.WorldStream;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class RemoveObjectByGuid: QuestPackNode
    {
        public override void Do()
        {
            string objectGuid = this.GetValueMeta("guid") as string;
            
            // Pending stream tasks are processed synchronously before checking whether the GUID
            // exists and is loaded.
            GameController.instance.streamController.ProcessTasksSync(0,0);
            
            if(GameController.instance.streamController.IsGuidExists(objectGuid))
            {
                if(GameController.instance.streamController.IsGuidLoaded(objectGuid))
                {
                    GameEntity entity = GameController.instance.streamController.GetObjectByGUID(objectGuid).GetGameEntity();
                    if (entity != null)
                    {
                        //unlock path if this module wants it
                        var pathLocker = entity.GetComponent<PathLocker>();
                        if(pathLocker!=null)
                        {
                           // Unlocked before the destroy, while the entity and its component still
                           // exist.
                           pathLocker.UnlockPath();    
                        }
                        
                        //destroy the entity
                        EntityFactory.Destroy(entity);
                    }
                } else
                {
                    var storage = GameController.instance.streamController.GetStorageByGUID(objectGuid);
                    GameController.instance.streamController.RemoveStorage(storage);
                }
                
                // Reset whenever the GUID existed, even if the loaded object had no game entity.
                GameController.Service<QuestTracking>()
                    .ResetCache();
            }
        }
    }
}
