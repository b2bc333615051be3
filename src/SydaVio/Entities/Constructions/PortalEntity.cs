/*
 * A teleport portal. Load decides where it leads, gathers nearby power components and subscribes
 * to power events. It can be used only while it is in the working state and every gathered power
 * component is working. Interaction fades the screen, moves the source entity and the player's
 * stream to the target, then shifts the source to a free place nearby. Save persists the state,
 * target and spawned enemy GUIDs, and OnUnload removes the handlers Load attached.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Components;
using SydaVio.Helpers;
using SydaVio.Extensions;
using SydaVio.Interfaces;
using SydaVio.Main.Services;
using SydaVio.Components.Nature;
using SydaVio.Components.GDS;

namespace SydaVio.Entities.Constructions
{
    public class PortalEntity : GameEntity, IInteractable
    {
        /// <summary>
        /// Holds power components within 45 units. It is filled by Load's radius scan and by
        /// PortalPowerLoaded events, and emptied by OnReset.
        /// </summary>
        List<PortalPowerComponent> powerEntities = new List<PortalPowerComponent>();

        Vector3 targetPosition;

        float spawnTimeout = 10f;
        float spawnTimeoutMax = 10f;
        int spawnCount = 3;

        /// <summary>
        /// GUIDs of enemies created by SpawnNewEnemy, persisted under "spawnedGuids".
        /// </summary>
        List<string> spawnedList = new List<string>();

        private enum eState
        {
            NONINITIALIZED = 0,
            WORKING = 1
        }

        /// <summary>
        /// Stays NONINITIALIZED only until the first Load, which switches it to WORKING.
        /// </summary>
        private eState currentState = eState.NONINITIALIZED;

        GameObject workingObject;
        GameObject disabledObject;

        bool visualWorkingState = false;

        public override void Awake()
        {
            base.Awake();

             transform.LockPathByRadius(true, 1f, 1f);

            // Child names come from config, falling back to "blue" and "red".
            workingObject = transform.FindChild(config.GetString("workingTransform", "blue")).gameObject;
            disabledObject = transform.FindChild(config.GetString("disabledTransform", "red")).gameObject;

            gameObject.AddComponent<GDSControlScript>();
        }

        public void UpdateVisualWorkingState(bool force = false)
        {
            SetVisualWorkingState(IsInteractable(), force);
        }

        public void SetVisualWorkingState(bool state, bool force = false)
        {
            // The non short-circuit | applies the change when the state differs or when forced, so
            // a forced call re-applies the same state to both children.
            if (visualWorkingState != state | force) {
                visualWorkingState = state;

                workingObject.SetActive(visualWorkingState);
                disabledObject.SetActive(!visualWorkingState);
            }
        }

        public override void OnReset()
        {
            base.OnReset();
            powerEntities.Clear();
        }

        public bool IsInteractable()
        {
            bool anotherCheck = true;
            for (int j = 0; j < powerEntities.Count; j++) {
                if (!powerEntities[j].isWorking) {
                    anotherCheck = false;
                    break;
                }
            }

            // With no power components the check passes, so a portal in the working state with no
            // power sources is usable.
            return currentState == eState.WORKING && (powerEntities.Count == 0 | anotherCheck);
        }

        string IInteractable.GetInteractLabel()
        {
            return config.GetString("interactLabel", "");
        }

        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);

            currentState = (eState)storage.GetInt("currentState", (int)eState.NONINITIALIZED);

            // On first load the target comes from the scatter data. It uses the direct
            // link_x/link_z coordinates, else the position of the storage found by link_guid, else
            // the character position. If the GUID lookup returns null, x and z keep their current
            // values.
            if (currentState == eState.NONINITIALIZED) {
                currentState = eState.WORKING;

                if (storage.GetObject("scatterData") !=  null && (storage.GetObject("scatterData") as Hashtable).ContainsKey("link_x")) {
                    targetPosition.x = (float)(storage.GetObject("scatterData") as Hashtable)["link_x"];
                    targetPosition.z = (float)(storage.GetObject("scatterData") as Hashtable)["link_z"];
                } else if (storage.GetObject("scatterData") != null && (storage.GetObject("scatterData") as Hashtable).ContainsKey("link_guid")) {
                    SpaceStorage ss = GameController.instance.streamController.GetStorageByGUID((storage.GetObject("scatterData") as Hashtable)["link_guid"] as string);
                    if (ss != null) {
                        Vector3 pos = ss.GetPosition();
                        targetPosition.x = pos.x;
                        targetPosition.z = pos.z;
                    }
                } else {
                    targetPosition.x = GameController.instance.worldFacade.characterPosition.x;
                    targetPosition.z = GameController.instance.worldFacade.characterPosition.y;
                }

                // The target height is snapped to the terrain in every first-load case.
                targetPosition.y = GameController.instance.worldFacade.GetHeight(targetPosition.x, targetPosition.z);
            } else {
                // Later loads reuse the target written by Save.
                targetPosition = storage.GetVector3("targetPosition");
            }

            // The scan radius of 45 matches the distance check in OnPortalPowerLoaded.
            GameEntity[] entities = RaycastHelper.GetEntitiesInRadius(transform.position, 45f);
            for (int i = 0; i < entities.Length; i++) {
                PortalPowerComponent cmp = entities[i].GetComponent<PortalPowerComponent>();
                if (cmp != null) {
                    powerEntities.Add(cmp);
                }
            }

            // Missing or differently typed saved data falls back to an empty list.
            spawnedList = storage.GetObject("spawnedGuids") as List<string>;
            if (spawnedList == null) spawnedList = new List<string>();

            GlobalEvents.AttachToEvent("PortalPowerLoaded", OnPortalPowerLoaded);
            GlobalEvents.AttachToEvent("PortalPowerChanged", OnPortalPowerChanged);

            // Forced, so the children match the state even when the cached flag already equals it.
            UpdateVisualWorkingState(true);
        }

        private void OnPortalPowerLoaded(string event_name, object[] param)
        {
            var cmp = param[0] as PortalPowerComponent;
            // A power component that loads after the portal joins only if it is within 45 units,
            // but the visuals are refreshed either way.
            if (Vector3.Distance(cmp.transform.position, transform.position) < 45f) {
                powerEntities.Add(cmp);
            }

            UpdateVisualWorkingState(true);
        }

        private void OnPortalPowerChanged(string event_name, object[] param)
        {
            UpdateVisualWorkingState();
        }

        public override void OnUnload()
        {
            base.OnUnload();

            // Pairs with the attach in Load, so an unloaded portal stops reacting to power events.
            GlobalEvents.DetachFromEvent("PortalPowerLoaded", OnPortalPowerLoaded);
            GlobalEvents.DetachFromEvent("PortalPowerChanged", OnPortalPowerChanged);
        }

        public override void Save(SpaceStorage storage)
        {
            base.Save(storage);
            storage.SetInt("currentState", (int)currentState);
            storage.SetVector3("targetPosition", targetPosition);
            storage.SetObject("spawnedGuids", spawnedList);
        }

        public void OnInteract(GameEntity sourceEntity)
        {
            if (IsInteractable()) {
                // The teleport steps run inside the BlinkFade callback rather than immediately.
                GameController.Service<Fader>().BlinkFade(() => {
                    sourceEntity.transform.position = targetPosition;
                    GameController.instance.streamController.TeleportTargetTransform(GameController.instance.playerEntity.transform, targetPosition.x, targetPosition.y, targetPosition.z);
                    // After the teleport, the source entity is moved to a free place near the
                    // target.
                    sourceEntity.transform.position = GameController.instance.worldTree.GetFreePlace(sourceEntity.transform.position, 3f, 5f, 10);
                }, 1f);
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            spawnTimeout -= Time.deltaTime;
        }

        public void SpawnNewEnemy()
        {
            string[] ids = config.GetStringArray("spawnEnemy");
            Vector3 pos = GameController.instance.worldTree.GetFreePlace(transform.position, 5f, 5f, 10);
            
            // Random.Range over ints excludes the upper bound, so any configured id can be chosen.
            BaseEntity entity = EntityFactory.CreateInWorld(ids[Random.Range(0, ids.Length)], pos);
            spawnedList.Add(entity.GUID);
        }
    }
}
