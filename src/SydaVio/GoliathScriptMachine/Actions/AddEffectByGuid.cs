/*
 * Script node that looks up a world object by its "guid" value and adds the effect named by
 * "effect" to that object's DamageEffectProcessor.
 */
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class AddEffectByGuid: QuestPackNode
    {
        public override void Do()
        {
            string guid = this.GetValueMeta("guid") as string;
            
            GameObject targetObject = GameController.instance.streamController.GetObjectByGUID(guid);
            // The node does nothing when the stream controller returns no object for the GUID.
            if(targetObject!=null)
            {
                DamageEffectProcessor dep = targetObject.GetGameEntity().GetComponent<DamageEffectProcessor>();
                dep.AddEffect(this.GetValueMeta("effect") as string);
            }
        }
    }
}
