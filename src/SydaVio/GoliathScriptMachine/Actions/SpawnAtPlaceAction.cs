/*
 * Creates one entity at a named world place, with optional extra storage entries and a creation
 * GUID, then resets the quest tracking cache. The place is either read or taken for use, depending
 * on "store_place". The entity and its GUID can be saved to script variables. When the place does
 * not exist nothing is spawned, but the cache is still reset.
 */
using System.Collections;
using System.Linq;
using SydaVio;
using SydaVio.QuestSystem;
using UnityEngine;
using SydaVio.Services;
using System;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class SpawnAtPlaceAction : QuestPackNode
    {
        public override void Do()
        {
            string entityName = GetValueMeta("entity") as string;
            string placeName = GetValueMeta("placeName") as string;
            string guidCreate = GetValueMeta("guidCreate") as string;
            string variable = GetValueMeta("variable") as string;
            string variable_guid = GetValueMeta("variable_guid") as string;
            bool removeIfInvisible = GetValueMeta("removeIfInvisible") as string == "true";
            bool isRespawnable = GetValueMeta("isRespawnable") as string == "true";

            string[] storageKeys = GetArrayValueMeta("storageKey").Select(x => x as string).ToArray();
            string[] storageValues = GetArrayValueMeta("storageData").Select(x => x as string).ToArray();

            if (string.IsNullOrEmpty(guidCreate))
            {
                // Without a given GUID a fresh one is generated, so guidCreate is never empty past
                // this point.
                guidCreate = Guid.NewGuid().ToString();
            }

            if (GameController.Service<WorldPlaceManager>().isPlaceExists(placeName))
            {
                Vector2 position;
                if (GetValueMeta("store_place") as string == "true")
                {
                    position = GameController.Service<WorldPlaceManager>().GetWorldPlace(placeName);
                } else
                {
                    position = GameController.Service<WorldPlaceManager>().GetWorldPlaceForUse(placeName);
                }
                Hashtable storage = new Hashtable
                {
                    { "isRespawnable", isRespawnable }
                };
                // Keys and values pair by index, so storageData needs at least as many entries as
                // storageKey. Hashtable.Add throws on a duplicate key, including a storage key of
                // "isRespawnable".
                for (int i = 0; i < storageKeys.Length; i++)
                {
                    storage.Add(storageKeys[i], storageValues[i]);
                }
                // The 2D place maps to the ground plane: x stays x, y becomes z, and the height is
                // 0.
                BaseEntity entity = EntityFactory.CreateInWorld(entityName, new Vector3(position.x, 0, position.y), storage, true, guidCreate);

                if (entity != null)
                {
					if(removeIfInvisible)
					{
                        ((GameEntity)entity).config.Set("removeIfInvisible", removeIfInvisible);
					}
                    if (!string.IsNullOrEmpty(variable))
                    {
                        this.SetMeta(variable, new GameEntity[] { entity as GameEntity });
                    }
                }
                // The GUID variable is set even when creation returned null.
                if (!string.IsNullOrEmpty(variable_guid))
                {
                    this.SetMeta(variable_guid, guidCreate);
                }
            }
            if(GameController.Service<SydaVio.QuestSystem.QuestTracking>() != null)
            {
                GameController.Service<SydaVio.QuestSystem.QuestTracking>().ResetCache();
            }

        }
    }
}
