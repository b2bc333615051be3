/*
 * Spawns crystal objects under the enemies of the effect's owner at a fixed interval while the
 * effect runs. Start caches the owner, its RelationshipComponent and a weapon loaded by name.
 * Update counts time until the "timeStep" setting is reached, then calls CreateCrystal. Each
 * crystal is fetched from the pooler, given a Crystal component and begun with the owner, the
 * weapon and the size settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.DamageSystem.Effects;
using SydaVio.Extensions;
using SydaVio.Main.Helpers;
using SydaVio.Main.SpellsEntities;
using UnityEngine;

namespace SydaVio.DamageSystem.SpellEffects
{
    public class CrystalSpell : DamageEffect
    {
        GameEntity sourceEntity;

        RelationshipComponent relationshipComponent;

        /// <summary>
        /// Every crystal this effect has spawned; later waves skip enemies near any of them.
        /// </summary>
        List<Crystal> positions;

        /// <summary>
        /// Seconds since the last wave.
        /// </summary>
        float timeStep;

        Weapon weapon;

        public CrystalSpell(string name) : base(name)
        {
            
        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            timeStep = 0;

            positions = new List<Crystal>();

            sourceEntity = effectProcessor.Entity;

            relationshipComponent = effectProcessor.Entity.GetComponent<RelationshipComponent>();

            weapon = effectProcessor.gameObject.LoadWeaponByName(GetString("weapon"), GetString("weaponPath"));

            base.Start(effectProcessor);
        }

        void CreateCrystal()
        {
            List<GameEntity> enemies = new List<GameEntity>();

            // A copy of the current enemy list, so filtering here leaves the relationship data
            // untouched.
            List<GameEntity> chekedEnemies = new List<GameEntity>(relationshipComponent.GetInstances("enemy"));

            // The first wave takes every enemy. Later waves drop enemies within "crystalRadius" of
            // any existing crystal and skip repeats, so with radius 3 an enemy at effective
            // distance 2 from a crystal gets none.
            if (positions.Count > 0)
            {
                for (int i = 0; i < chekedEnemies.Count; i++)
                {
                    bool isValid = true;

                    for (int j = 0; j < positions.Count; j++)
                    {
                        if (chekedEnemies[i].GetEffectiveDistanceToVec(positions[j].transform.position) < GetFloat("crystalRadius"))
                        {
                            isValid = false;
                            break;
                        }
                    }

                    if (isValid)
                    {
                        if (!enemies.Contains(chekedEnemies[i]))
                        {
                            enemies.Add(chekedEnemies[i]);
                        }   
                    }
                }
            }
            else
            {
                // Here the list is used as is, without the duplicate check.
                enemies = chekedEnemies;
            }

            foreach (GameEntity entity in enemies)
            {
                GameObject o = GameController.instance.pooler.Fetch(GetString("prefab"));

                o.transform.position = entity.cachedTransform.position;

                Crystal c = o.AddComponent<Crystal>();

                o.SetActive(true);

                // The lifetime passed to the crystal is "time_offset" plus timeout.
                c.Begin(sourceEntity, weapon, GetFloat("minSize"), GetFloat("maxSize"), GetFloat("time_offset") + timeout);

                positions.Add(c);
            }
        }

        public override bool Update()
        {
            timeStep += Time.deltaTime;

            // With "timeStep" at 0.5 and 60 frames per second, a wave spawns about every 30
            // frames. The timer resets to 0, dropping any overshoot.
            if (timeStep >= GetFloat("timeStep"))
            {
                CreateCrystal();

                timeStep = 0;
            }
            // base.Update decides when the effect ends.
            return base.Update();
        }
    }
}
