/*
 * Quest node that spawns an entity of the "entity" type at a free spot near the script's entity.
 * The new entity's storage is seeded with key/value pairs.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Services;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class SpawnEntityAround : QuestPackNode
    {
        public override void Do()
        {
			GameEntity entity = this.GetMeta("Entity") as GameEntity;
			
			if(entity == null)
			{
				return;
			}
			
			string entityType = GetValueMeta("entity") as string;
			string[] storageKeys = this.GetArrayValueMeta("storageKey").Select(x => x as string).ToArray();
			string[] storageData = this.GetArrayValueMeta("storageData").Select(x => x as string).ToArray();
			
			Hashtable storage = new Hashtable();
			// Every spawn is marked non-respawnable. Hashtable.Add throws on a duplicate key, so
			// storageKey must not repeat a key or include "isRespawnable".
			storage.Add("isRespawnable", "false");
			
			// Keys and data pair up by index, so storageData needs at least as many entries as
			// storageKey.
			for(int j=0; j<storageKeys.Length; ++j)
			{
				storage.Add(storageKeys[j], storageData[j]);
			}

			Vector3 spawnPosition = GetFreePosition(entity.transform.position);
			BaseEntity spawnedEntity = EntityFactory.CreateInWorld(entityType, spawnPosition, storage, true);
        }
		
		public Vector3 GetFreePosition(Vector3 position)
		{
			// Placement is handed to the world tree's free-place search around the given position.
			return GameController.instance.worldTree.GetFreePlace(position, 1.0f, 8.0f, 10, 0.0f);
		}
	}
}
