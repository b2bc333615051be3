/*
 * Reads an entity name, a place GUID and parallel key and data arrays from the node's metadata,
 * then spawns the entity at that place's position with the pairs as storage data and registers it
 * with the player base.
 */
using System.Collections;
using System.Linq;
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Services.Base;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class CreateNPCOnBase: QuestPackNode
    {
        public override void Do()
        {
            string entity = this.GetValueMeta("entity") as string;
            string placeGuid = this.GetValueMeta("placeGuid") as string;
            var storageKeys = this.GetArrayValueMeta("storageKey").Select(x=>x as string).ToArray();
            var storageData = this.GetArrayValueMeta("storageData").Select(x=>x as string).ToArray();
     
            var placePos =GameController.instance.streamController.GetPositionByGUID(placeGuid);
            Hashtable storageDataHashtable = new Hashtable();
            // Pairs each key with the data entry at the same index, so a repeated key makes
            // Hashtable.Add throw.
            for(int i=0; i < storageKeys.Length; i++)
            {
                storageDataHashtable.Add(storageKeys[i], storageData[i]);
            }
            
            var entityObj = EntityFactory.Create(entity, new UnityEngine.Vector3(placePos.x, placePos.y, placePos.z), true, storageDataHashtable);
            // A null result registers nothing with the base.
            if(entityObj!=null)
            {
                GameController.Service<PlayerBaseService>().AddNewEntity(entityObj);
            }                                       
            
        }
    }
}
