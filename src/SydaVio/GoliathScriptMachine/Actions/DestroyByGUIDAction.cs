/*
 * Script node that destroys the loaded object named by "guid" through the entity factory and then
 * resets the quest tracking cache.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Services;
using UnityEngine;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class DestroyByGUIDAction: ScriptNode
    {
        public override void Do()
        {
            string targetObjectGuid = this.GetValueMeta("guid") as string;
            
            GameObject targetObject = GameController.instance.streamController.GetObjectByGUID(targetObjectGuid);
            if(targetObject!=null)
            {
                EntityFactory.Destroy(targetObject.GetGameEntity());

                // The cache is reset only when something was destroyed; unloaded or unknown GUIDs
                // leave everything unchanged.
                GameController.Service<QuestTracking>().ResetCache();
            }
        }
    }
}
