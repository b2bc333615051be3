/*
 * Spawns one entity near the player's view and can store both the entity and its creation GUID in
 * script variables. GetPosition first tries ten random free spots beyond the screen-middle hit
 * points. It then tries four points 3 units from the player, and finally falls back to the
 * player's own position, so a position is always returned. Storage, respawnability and removal
 * when invisible are handled as in the place-based spawn.
 */
using SydaVio.QuestSystem;
using System;
using UnityEngine;
using System.Linq;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class SpawnSingleEntityAround : QuestPackNode
    {
        public override void Do()
        {
            string entityName = GetValueMeta("entity") as string;
            string guidCreate = GetValueMeta("guidCreate") as string;
            string variable = GetValueMeta("variable") as string;
            string variable_guid = GetValueMeta("variable_guid") as string;
            bool removeIfInvisible = GetValueMeta("removeIfInvisible") as string == "true";
            bool isRespawnable = GetValueMeta("isRespawnable") as string == "true";

            string[] storageKeys = GetArrayValueMeta("storageKey").Select(x => x as string).ToArray();
            string[] storageValues = GetArrayValueMeta("storageData").Select(x => x as string).ToArray();

            // guidCreate is filled before spawning, so variable_guid receives the same GUID the
            // factory was given.
            if (string.IsNullOrEmpty(guidCreate))
            {
                guidCreate = Guid.NewGuid().ToString();
            }

            Vector3 spawnPosition = GetPosition();

            System.Collections.Hashtable storage = new()
            {
                { "isRespawnable", isRespawnable }
            };
            for (int i = 0; i < storageKeys.Length; i++)
            {
                storage.Add(storageKeys[i], storageValues[i]);
            }
            // The height is forced to 0; only the x and z of the chosen position are kept.
            BaseEntity entity = EntityFactory.CreateInWorld(entityName, new Vector3(spawnPosition.x, 0, spawnPosition.z), storage, true, guidCreate);

            if (entity != null)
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
            // The GUID variable is set even when creation returned null.
            if (!string.IsNullOrEmpty(variable_guid))
            {
                this.SetMeta(variable_guid, guidCreate);
            }

        }

        public Vector3 GetPosition()
        {
            // Only the near, exact and exact-centre hits serve as candidates; the far hit is not
            // used.
            Helpers.RaycastHelper.RaycastScreenMiddles(out Vector3 hitPointNear, out Vector3 hitPointExactly, out Vector3 hitPointExactlyCenter, out Vector3 hitPointFar);
            Vector3[] middleOnScreens = new Vector3[3] { hitPointNear, hitPointExactly, hitPointExactlyCenter };
            // Each try rolls a new random candidate. A position counts as free when the world tree
            // query at it returns nothing.
            for (int i = 0; i < 10; i++)
            {
                Vector3 position = GetFreePosition(middleOnScreens);

                if (GameController.instance.worldTree.Query(position).Count == 0)
                {
                    return position;
                }
            }

            // The fallback points lie 3 units along +x, -x, +z and -z from the player and are
            // checked in that order.
            Vector3[] positions = new Vector3[]
            {
                GameController.instance.playerEntity.transform.position + Vector3.right * 3,
                GameController.instance.playerEntity.transform.position + Vector3.left * 3,
                GameController.instance.playerEntity.transform.position + Vector3.forward * 3,
                GameController.instance.playerEntity.transform.position + Vector3.back * 3 };

            for (int i = 0; i < positions.Length; i++)
            {
                if (GameController.instance.worldTree.Query(positions[i]).Count == 0)
                {
                    return positions[i];
                }
            }
            // When all four are occupied, the player's own position is returned without being
            // checked.
            return GameController.instance.playerEntity.transform.position;
        }

        /// <summary>
        /// Moves a random candidate 10 units away from the player before the world tree adjusts it.
        /// For example, a point 4 units in front of the player ends up 14 units in front.
        /// </summary>
        public Vector3 GetFreePosition(Vector3[] positions)
        {
            Vector3 position = positions[UnityEngine.Random.Range(0, positions.Length)];
            Vector3 direction = ((GameController.instance.playerEntity.transform.position - position).normalized * 10) * -1;
            position = position + direction;
            position = GameController.instance.worldTree.GetFreePlace(position, 1f);
            return position;
        }
    }
}
