/*
 * Sequence that casts a buff when the entity has a priority enemy and its reload check passes. It
 * plays a configured animation, applies the buff effects in the animation callback, then waits a
 * reload time read from config. Targets are visible entities with the configured tag within
 * "radius" whose name or type matches "entity_type". "send_type" then selects all, a random subset
 * or a health-sorted subset of "target_count". The node reports that it cannot be interrupted, and
 * it asks to interrupt others on the same condition it uses to start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SydaVio;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using SydaVio.Main.AI.Custom.GnarkBoss;
using UnityEngine;

namespace SydaVio.AI.Fight
{
    public class AI_BaffCastSequence : BTSequence
    {
        private Vision vision;
        public AI_BaffCastSequence(GameEntity entity) : base(entity, null)
        {
            vision = entity.GetComponent<Vision>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);
            // Children are built from config in SetXML, so SetXML must run before the sequence is
            // visited. The reload time is read through a lambda, so the config is read whenever
            // the reload child needs the value.
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, Check),
                new AI_ShowAnimation(entity, GetConfigString("animation_name"),OnEndAnimationCallback, GetConfigString("animation_event")),
                new AI_DynamicReload(entity, () => GetConfigFloat("reload_time"))
            };

            SetParentToChilds();
        }

        private bool Check(GameEntity baseEnty, BTNode node)
        {
            return entity.GetPriorityEnemy() != null && CheckReload();
        }

        /// <summary>
        /// Every effect is added to every selected entity. Entities without a DamageEffectProcessor
        /// are skipped, so 2 effects on 3 valid targets means 6 AddEffect calls.
        /// </summary>
        private void OnEndAnimationCallback()
        {
            var heals = this.GetEntities(GetConfigString("targeting"), GetConfigStringArray("entity_type"));
            var effects = GetConfigStringArray("baff_effect");
            for (var i = 0; i < effects.Length; i++)
            {
                for (var j = 0; j < heals.Count; j++)
                {
                    var processor = heals[j].GetComponent<DamageEffectProcessor>();

                    if (processor == null)
                        continue;

                    processor.AddEffect(effects[i]);
                }
            }
        }

        private List<GameEntity> GetEntities(string type, string[] entityTypes)
        {
            var entities = vision.GetVisibleEntitiesByRSTag(type, GetConfigFloat("radius"));
            var enemies = new List<GameEntity>();

            for (var i = 0; i < entities.Length; i++)
            {
                for(var j = 0; j < entityTypes.Length; j++)
                {
                    // The inner break stops once an entity matches, so each visible entity is
                    // added once even if it matches several types.
                    if (entities[i].name == entityTypes[j] || entities[i].CheckType(entityTypes[j]))
                    {
                        enemies.Add(entities[i]);
                        break;
                    }
                }
            }

            var lst = new List<GameEntity>();
            var send = GetConfigString("send_type");
            var count = GetConfigInt("target_count");
            // An unknown "send_type" matches no case and returns an empty list, so no buff is
            // applied.
            switch (send)
            {
                case "all":
                    lst = enemies;
                    break;
                case "random":
                    var list = new List<int>();
                    // Picks up to `count` distinct indices. When `count` is at least the number of
                    // candidates, every candidate is taken.
                    RandomIndexes(list, count, enemies.Count);
                    for(var i = 0; i < list.Count; i++)
                    {
                        lst.Add(enemies[list[i]]);
                    }
                    break;
                case "sorted":
                    var sorting = GetConfigString("sorting_type");
                    var priorities = new Dictionary<GameEntity, float>();
                    for(var i = 0; i < enemies.Count; i++)
                    {
                        priorities.Add(enemies[i], enemies[i].GetComponent<HealthComponent>().Amount);
                    }
                    switch (sorting)
                    {
                        // "health>" orders by ascending Amount, so the weakest come first. With
                        // healths 30, 80, 50 and count 2 it picks 30 then 50, while "health<"
                        // picks 80 then 50.
                        case "health>":
                            var min = count;
                            foreach (var item in priorities.OrderBy(i => i.Value))
                            {
                                // The counter is decremented before the check, so a count of 0 or
                                // less still adds exactly one entity when any candidate exists.
                                min--;
                                lst.Add(item.Key);
                                if (min <= 0)
                                    break;
                            }
                            break;
                        case "health<":
                            var max = count;
                            foreach (var item in priorities.OrderByDescending(i => i.Value))
                            {
                                max--;
                                lst.Add(item.Key);
                                if (max <= 0)
                                    break;
                            }
                            break;
                        default:
                            var def = count;
                            // With no recognised "sorting_type", the first `count` entries in the
                            // dictionary's enumeration order are taken.
                            foreach (var item in priorities)
                            {
                                def--;
                                lst.Add(item.Key);
                                if (def <= 0)
                                    break;
                            }
                            break;
                    }
                    break;
            }
            return lst;
        }

        private void RandomIndexes(List<int> list, int count, int maxCount)
        {
            // Also covers an empty candidate list: with maxCount 0, no indices are added.
            if(count >= maxCount)
            {
                for(var i = 0; i < maxCount; i++)
                {
                    list.Add(i);
                }
                return;
            }

            var val = UnityEngine.Random.Range(0, maxCount);
            // A repeated index does not consume `count`. The recursion draws again until enough
            // distinct indices exist, so choosing 2 of 5 takes at least two draws.
            if (count > 0 && !list.Contains(val))
            {
                list.Add(val);
                count--;
            }

            if (count > 0)
                RandomIndexes(list, count, maxCount);
        }

        /// <summary>
        /// Reports to the tree that this sequence cannot be interrupted.
        /// </summary>
        public override bool CanInterrupt()
        {
            return false;
        }

        public override bool RequestInterrupt()
        {
            return entity.GetPriorityEnemy() != null && CheckReload();
        }
    }
}
