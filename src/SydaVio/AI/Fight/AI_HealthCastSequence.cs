/*
 * Heals friendly entities. The conditional gathers visible friends within the radius that match a
 * configured name or type and keeps up to target_count of those with the lowest health. It drops
 * any above healthPercentBound and stores the result in a field. The animation callback heals that
 * stored list, and a reload follows. RequestInterrupt runs the same selection but discards the
 * list, so the callback heals whatever the last Check produced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Helpers;
using SydaVio.Main.AI.Custom.GnarkBoss;
using UnityEngine;

namespace SydaVio.AI.Fight
{
    public class AI_HealthCastSequence : BTSequence
    {
        private Vision vision;
        /// <summary>
        /// Written by Check and read by the animation callback; it stays null until Check has run.
        /// </summary>
        private List<GameEntity> entities;

        public AI_HealthCastSequence(GameEntity entity) : base(entity)
        {
            vision = entity.GetComponent<Vision>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, Check),

                new AI_ShowAnimation(entity, GetConfigString("animation_name"), OnEndAnimationCallback, GetConfigString("animation_event")),
                new AI_DynamicReload(entity, () => GetConfigFloat("reload_time"))
            };
            SetParentToChilds();
        }

        private void OnEndAnimationCallback()
        {
            switch (GetConfigString("heal_type"))
            {
                // For "percent", each entity gains MaxAmount × percent, so 0.2 on a maximum of 500
                // adds 100. "value" adds a flat amount, and any other heal_type heals nothing.
                case "percent":
                    float percent = GetConfigFloat("percent");
                    for (int i = 0; i < entities.Count; i++)
                    {
                        HealthComponent health = entities[i].GetComponent<HealthComponent>();
                        float value = health.MaxAmount * percent;
                        health.Increase(value);
                    }
                    break;
                case "value":
                    float amount = GetConfigFloat("health");
                    for (int i = 0; i < entities.Count; i++)
                    {
                        HealthComponent health = entities[i].GetComponent<HealthComponent>();
                        health.Increase(amount);
                    }
                    break;
            }
        }

        private List<GameEntity> GetEntities()
        {
            List<GameEntity> entities = new List<GameEntity>();
            GameEntity[] gameEntities = vision.GetVisibleEntitiesByRSTag("friend", GetConfigFloat("radius"));
            string[] names = GetConfigStringArray("entity");

            // Keying by entity keeps an entity that matches several names from being counted
            // twice.
            Dictionary<GameEntity, HealthComponent> temp = new Dictionary<GameEntity, HealthComponent>();
            for (int i = 0; i < gameEntities.Length; i++)
            {
                for (int j = 0; j < names.Length; j++)
                {
                    if (gameEntities[i].name == names[j] || gameEntities[i].CheckType(names[j]))
                        temp[gameEntities[i]] = gameEntities[i].GetComponent<HealthComponent>();
                }
            }

            int target_count = GetConfigInt("target_count");
            // The counter is decremented before the test and the entity is added before the break.
            // So target_count 2 yields two entities, and 0 or a negative count still yields one.
            int counter = target_count;
            // Ascending by absolute Amount, not by percentage, so the most damaged in raw points
            // come first.
            foreach (var item in temp.OrderBy(i => i.Value.Amount))
            {
                counter--;
                entities.Add(item.Key);
                if (counter <= 0)
                    break;
            }

            // The percent filter runs after the count cap, so fewer than target_count may remain.
            // Entities without a cachedHealthComponent are kept.
            entities.RemoveAll(x => x.cachedHealthComponent != null && x.cachedHealthComponent.GetPercentAmount() > GetConfigFloat("healthPercentBound"));
            return entities;
        }

        private bool Check(GameEntity entity, BTNode node)
        {
            entities = GetEntities();

            if (entities.Count == 0)
                return false;

            // Even with heal targets, the cast also needs a priority enemy and a ready reload.
            return entity.GetPriorityEnemy() != null && CheckReload();
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        public override bool RequestInterrupt()
        {
            return entity.GetPriorityEnemy() != null && CheckReload() && GetEntities().Count > 0;
        }
    }
}
