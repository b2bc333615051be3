/*
 * Base script node with helpers for spawning. They pick an entity type from the "entity" list,
 * build a storage hashtable from paired key and data lists, and create the entity in the world. Do
 * itself only calls the base Do, so spawning happens only when a caller uses these helpers.
 */
using System;
using System.Collections;
using System.Linq;
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class BaseSpawnAction : QuestPackNode
    {   
        /// <summary>
        /// Returns one entry from "entity" at random. Entries starting with "$" name a target list
        /// and are replaced by a random item from it. An empty list returns null.
        /// </summary>
        public virtual string GetEntityType()
        {
            var items = this.GetArrayValueMeta("entity").Select(x=>x as string);

            // Ordering by fresh GUIDs shuffles the list; the query is lazy, so only the first
            // entry is ever resolved.
            items = items.OrderBy(x=> Guid.NewGuid());
            
            items = items.Select(x=>
            {
                if(x.StartsWith("$"))
                {
                    return GameController.Service<TargetListService>().GetRandomItem(x.Substring(1));
                }
                return x;
            });
            
            return items.FirstOrDefault();
        }
                
        public override void Do()
        {
            base.Do();
        }
        
        /// <summary>
        /// Uses storageData["guid"] as the new entity's GUID when present, otherwise a fresh one;
        /// the Y coordinate is forced to 0.
        /// </summary>
        public BaseEntity SpawnEntity(string eType, Vector3 position, Hashtable storageData)
        {
            var d = storageData;
            
            var newGuid = Guid.NewGuid().ToString();
            
            if (storageData.ContainsKey("guid"))
            {
                newGuid = storageData["guid"] as string;

            }

            BaseEntity result = EntityFactory.CreateInWorld(eType, new Vector3(position.x, 0, position.z), d, true, newGuid);
            return result;
        }
        
        public Hashtable GetStorageHashtable()
        {
            var storageKeys = this.GetArrayValueMeta("storageKey").Select(x=>x as string).ToArray();
            var storageData = this.GetArrayValueMeta("storageData").Select(x=>x as string).ToArray();
            Hashtable storageDataHashtable = new Hashtable();
            // Keys and data are paired by index. Extra data entries are ignored, a shorter data
            // list throws an index error, and a repeated key makes Hashtable.Add throw.
            for(int i=0; i < storageKeys.Length; i++)
            {
                storageDataHashtable.Add(storageKeys[i], storageData[i]);
            }
            return storageDataHashtable;
        }
    }
}
