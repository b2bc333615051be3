/*
 * Weather effect that, on a repeating timer, spawns a prefab entity either right next to the
 * player or near a random enemy around them, and dims the light while it runs. Outside pause,
 * Update counts down by the weather service's update step and calls SpawnEntity when the timer
 * runs out. Start and Stop set and restore brightness on top of the FXWeather behaviour.
 */
using System.Xml;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Components.Character;
using System.Collections.Generic;
using SydaVio.Helpers;

namespace SydaVio.Services.Weather
{
    public class FXPrefabRain : FXWeather
    {
        private string m_PrefabName;

        // radius ogo spawnbolt c red
        private float m_SpawnRadius = 20;

        // timer 4 spawnbolt
        private float m_SpawnTimeout = 5;

        private float m_CurrentSpawnTimeout = 5;

        // Player Hit
        private float m_PlayerHitChance = 100; // %

        private float m_Brightness = 0.8f; //svet na regione

        public FXPrefabRain(XmlNode node) : base(node)
        {
            // The config default of 0 replaces the field default of 100, so without the attribute
            // only perks and components give a direct hit chance.
            m_PlayerHitChance = node.GetFloatAttribute("playerHitChance", 0);
            m_Brightness = node.GetFloatAttribute("brightness", 0.8f);
            m_SpawnTimeout = node.GetFloatAttribute("spawnBoltTimeout", 5);
            m_PrefabName= node.GetStringAttribute("prefabName", "FallingMeteoriteCraterEntity");
        }

        public override void Start()
        {
            base.Start();
            m_CurrentSpawnTimeout = m_SpawnTimeout;
            GameController.Service<LightController>().brightness = m_Brightness;
        }

        public override void Stop()
        {
            base.Stop();
            GameController.Service<LightController>().brightness = 1;
        }

        public override bool Update()
        {
            if (!GameController.isPaused)
            {
                m_CurrentSpawnTimeout -= GameController.Service<WeatherService>().GetUpdateStep();
                // The timer resets to the full timeout instead of carrying the overshoot, so each
                // expiry gives exactly one spawn.
                if (m_CurrentSpawnTimeout < 0)
                {
                    m_CurrentSpawnTimeout = m_SpawnTimeout;
                    SpawnEntity();
                }
            }
            return base.Update();
        }

        public void SpawnEntity()
        {
            Vector3 playerPos = GameController.instance.playerEntity.cachedTransform.position;
            Vector3 spawnDirection = Random.insideUnitSphere;
            spawnDirection.y = 0;
            spawnDirection.Normalize();

            float playerHitChance = m_PlayerHitChance;

            MechMakerComponent playerComp = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<MechMakerComponent>();
            if (playerComp != null)
            {
                playerHitChance += playerComp.GetConfigSumFloatValue("storm_hit_chance", false);
            }
            playerHitChance += GameController.Service<GlobalPerkService>().GetFloatValue("storm_hit_chance", 0);
            // The hit chance sums the base value, the current character's "storm_hit_chance"
            // config and the global perk of the same name. A character without MechMakerComponent
            // never gets a direct hit.
            bool autoaim = MathfHelper.Chance(playerHitChance);
            if (playerComp == null) autoaim = false;

            // Both bounds of the direct-hit range are integers, so a direct hit lands 0, 1 or 2
            // units from the player. Otherwise the float range gives 3 up to the spawn radius,
            // which is 20 by default.
            float spawnDistance = autoaim ? UnityEngine.Random.Range(0, 3) : UnityEngine.Random.Range(3, m_SpawnRadius);

            playerPos += spawnDirection * spawnDistance;

            // A miss is moved onto a random non-npc Enemy entity within 10 of the offset point,
            // when one exists.
            if (!autoaim)
            {
                var entities = RaycastHelper.GetEntitiesInRadiusByTypes(playerPos, new string[] { "Enemy" }, 10);
                var filterEntity = new List<GameEntity>();
                foreach (var item in entities) {
                    if (!item.CheckType("npc")) {
                        filterEntity.Add(item);
                    }
                }
                if (filterEntity.Count > 0) {
                    playerPos = filterEntity[Random.Range(0, filterEntity.Count)].cachedTransform.position;
                }
            }

            playerPos.y = GameController.instance.worldFacade.GetHeight(playerPos);

            // do not spawn inside base 4tobi ne ubivalo vragov na baze
            if (!GameController.Service<PlayerBaseService>().IsPositionOnBase(playerPos))
            {
                //check if point is not blocked
                var grid = Apex.WorldGeometry.GridManager.instance.GetGrid(playerPos);
                // Without a grid at the point nothing spawns.
                if (grid != null)
                {
                    var cell = grid.GetCell(playerPos);
                    var iter = 0;
                    // A permanently blocked cell is escaped by up to 20 random horizontal nudges
                    // of less than one unit each; if the cell is still blocked, this cycle spawns
                    // nothing.
                    while (cell.isPermanentlyBlocked && iter < 20)
                    {
                        var rnd = Random.insideUnitSphere;
                        rnd.y = 0;
                        playerPos += rnd;
                        cell = grid.GetCell(playerPos);
                        iter++;
                    }

                    if (!cell.isPermanentlyBlocked)
                    {
                        // Height is read again because GetFreePlace can move the point.
                        playerPos = GameController.instance.worldTree.GetFreePlace(playerPos, 0.5f, 8, 20);
                        playerPos.y = GameController.instance.worldFacade.GetHeight(playerPos);
                        EntityFactory.CreateInWorld(m_PrefabName, playerPos);
                    }
                }
            }
        }
    }
}
