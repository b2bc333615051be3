/*
 * Spawns one entity at a spawn point found by GUID. When that GUID is loaded in the stream
 * controller, the position comes from the live object; otherwise it comes from the stored space
 * record. Extra storage entries, respawnability, removal when invisible and an output variable are
 * handled as in the other spawn actions. A missing point logs a warning and spawns nothing.
 */
using System.Collections;
using System.Linq;
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.QuestSystem;
using UnityEngine;
using System;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class SpawnAtPointAction : ScriptNode
	{
		public override void Do()
		{
			string entityName = GetValueMeta("entity") as string;
			string guidPosition = GetValueMeta("guidPosition") as string;
			string guidCreate = GetValueMeta("guidCreate") as string;
			string variable = GetValueMeta("variable") as string;
			bool removeIfInvisible = GetValueMeta("removeIfInvisible") as string == "true";
			bool isRespawnable = GetValueMeta("isRespawnable") as string == "true";

			string[] storageKeys = GetArrayValueMeta("storageKey").Select(x => x as string).ToArray();
			string[] storageValues = GetArrayValueMeta("storageData").Select(x => x as string).ToArray();

			if (string.IsNullOrEmpty(guidCreate))
			{
				guidCreate = Guid.NewGuid().ToString();
			}

			Vector3 spawnPosition;
			Vector3 spawnRotation;
			// Loaded points are read from their transform, while unloaded ones fall back to the
			// stream grid's saved position and rotation.
			if (GameController.instance.streamController.IsGuidLoaded(guidPosition))
			{
				//Get spawn point
				GameObject obj = GameController.instance.streamController.GetObjectByGUID(guidPosition);
				if (obj == null)
				{
					Debug.LogWarning("Can't find place to spawn: " + entityName);
					return;
				}

				spawnPosition = obj.transform.position;
				spawnRotation = obj.transform.rotation.eulerAngles;
			}
			else
			{
				SydaVio.Zentevel.WorldStream.Grid.SpaceStorage spaceStorage = GameController.instance.streamController.GetStorageByGUID(guidPosition);
				if(spaceStorage == null)
				{
					Debug.LogWarning("Can't find place to spawn: " + entityName);
					return;
				}
				spawnPosition = spaceStorage.GetPosition();
				spawnRotation = spaceStorage.GetRotation();
			}

			System.Collections.Hashtable storage = new System.Collections.Hashtable();
			storage.Add("isRespawnable", isRespawnable);
			// Keys and values pair by index. A duplicate key, including "isRespawnable", makes
			// Hashtable.Add throw.
			for(int i = 0; i < storageKeys.Length; i++)
            {
				storage.Add(storageKeys[i], storageValues[i]);
            }
			// The fourth argument is false here, whereas the place-based and screen-based spawn
			// actions pass true.
			BaseEntity entity = EntityFactory.CreateInWorld(entityName, spawnPosition, storage, false, guidCreate);

			if(entity != null)
            {
				if (removeIfInvisible)
				{
					((GameEntity)entity).config.Set("removeIfInvisible", removeIfInvisible);
				}
				if (!string.IsNullOrEmpty(variable))
				{
					this.SetMeta(variable, new GameEntity[] { entity as GameEntity });
				}
			}
		}
	}
}
