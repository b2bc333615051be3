/*
 * Keeps the entity types for each relationship tag and the entities held per tag. A tag's types
 * are built lazily and cached: the config array, plus runtime additions, minus runtime removals;
 * only those additions and removals are saved, and loading clears the cache so it is rebuilt from
 * them. Held entities carry a priority; every query first purges destroyed or inactive ones, then
 * picks the highest priority with the nearest breaking ties. Enemy, food and bait lookups fall
 * back to a Vision scan when nothing suitable is held.
 */
using System.Collections.Generic;
using UnityEngine;
using SydaVio.Helpers;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Character
{
    // Relationship tags ("enemy", "friend", "food", "bait", "alertness", ...) name entity types, from the config
    // arrays of the same key plus types added at runtime; instances are the entities currently held for a tag.
    public class RelationshipComponent : BaseComponent
    {
        private class Instance
        {
            public GameEntity entity;
            /// <summary>
            /// Raised by a repeated AddInstance to the higher value and by UpdateTarget one at a
            /// time.
            /// </summary>
            public float priority;
        }

        /// <summary>
        /// Cache of merged types per tag, filled by the first GetTagTypes call for that tag.
        /// </summary>
        private Dictionary<string, List<string>> tagTypes = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> remoteTagTypes = new Dictionary<string, List<string>>();
        /// <summary>
        /// AddTagType and RemoveTagType move a type out of one of these saved lists into the other,
        /// so a type ends up in only one of them.
        /// </summary>
        private Dictionary<string, List<string>> removedTagTypes = new Dictionary<string, List<string>>();
        private Dictionary<string, List<Instance>> instances = new Dictionary<string, List<Instance>>();
        /// <summary>
        /// Holds enemy scans in GetPriorityEnemy to one per 0.5 seconds.
        /// </summary>
        private float nextScanTime;

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            remoteTagTypes = storage.GetObject("remoteTagTypes") as Dictionary<string, List<string>> ?? new Dictionary<string, List<string>>();
            removedTagTypes = storage.GetObject("removedTagTypes") as Dictionary<string, List<string>> ?? new Dictionary<string, List<string>>();
            tagTypes.Clear();
            instances.Clear();
        }

        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            storage.SetObject("remoteTagTypes", remoteTagTypes);
            storage.SetObject("removedTagTypes", removedTagTypes);
        }

        public override void OnReset()
        {
            base.OnReset();
            instances.Clear();
        }

        public List<string> GetTagTypes(string tag)
        {
            List<string> types;
            if (!tagTypes.TryGetValue(tag, out types))
            {
                types = new List<string>();
                if (Entity != null && Entity.config != null)
                {
                    types.AddRange(Entity.config.GetStringArray(tag));
                }
                foreach (string type in TagList(remoteTagTypes, tag))
                {
                    if (!types.Contains(type)) types.Add(type);
                }
                // Applied after the additions, so a type both in config and removed stays out.
                types.RemoveAll(TagList(removedTagTypes, tag).Contains);
                tagTypes[tag] = types;
            }
            return types;
        }

        public void AddTagType(string tag, string type)
        {
            TagList(removedTagTypes, tag).Remove(type);
            if (!TagList(remoteTagTypes, tag).Contains(type)) TagList(remoteTagTypes, tag).Add(type);
            // The cache may already hold the type from the remote list, which is why it is checked
            // before adding.
            if (!GetTagTypes(tag).Contains(type)) GetTagTypes(tag).Add(type);
        }

        public void RemoveTagType(string tag, string type)
        {
            TagList(remoteTagTypes, tag).Remove(type);
            if (!TagList(removedTagTypes, tag).Contains(type)) TagList(removedTagTypes, tag).Add(type);
            // RemoveAll also drops duplicates that came from the config array.
            GetTagTypes(tag).RemoveAll(x => x == type);
        }

        public bool IsFriend(GameEntity entity)
        {
            // The entity itself always counts as a friend.
            return entity != null && (entity == Entity || entity.CheckTypes(GetTagTypes("friend")));
        }

        public void AddTarget(GameEntity entity, string type)
        {
            AddInstance(type, entity, 1f);
        }

        public void AddInstance(string type, GameEntity entity, float priority = 1f)
        {
            // Null and the entity itself are never held.
            if (entity == null || entity == Entity) return;

            Instance instance = Find(type, entity);
            if (instance != null)
            {
                // A duplicate add keeps the higher priority instead of adding a second entry.
                instance.priority = Mathf.Max(instance.priority, priority);
            }
            else
            {
                List(type).Add(new Instance { entity = entity, priority = priority });
            }
        }

        public bool HasInstance(string type, GameEntity entity)
        {
            return entity != null && Find(type, entity) != null;
        }

        public void RemoveInstance(string type, GameEntity entity)
        {
            List(type).RemoveAll(x => x.entity == entity);
        }

        public void ClearByType(string type)
        {
            List(type).Clear();
        }

        public void DropTargets()
        {
            instances.Clear();
        }

        public GameEntity[] GetInstances(string type)
        {
            // Purged first, so the array holds only live, active entities.
            List<Instance> list = Cleanup(type);
            GameEntity[] result = new GameEntity[list.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = list[i].entity;
            }
            return result;
        }

        // The latest hitter rises in priority among the held targets.
        public void UpdateTarget(GameEntity entity)
        {
            foreach (List<Instance> list in instances.Values)
            {
                foreach (Instance instance in list)
                {
                    if (instance.entity == entity)
                    {
                        // Raised in every tag list that holds the entity, by 1 for each call.
                        instance.priority += 1f;
                    }
                }
            }
        }

        public bool IsHaveTarget(string type)
        {
            return GetPriorityEntity(type) != null;
        }

        public GameEntity GetPriorityEntity(string type)
        {
            GameEntity best = null;
            float bestPriority = float.MinValue;
            float bestDistance = float.MaxValue;
            foreach (Instance instance in Cleanup(type))
            {
                if (!IsSuitable(type, instance.entity)) continue;

                float distance = Entity.GetSimpleDistance(instance.entity.gameObject);
                // Priority 2 at distance 10 wins over priority 1 at distance 3; at equal priority
                // the nearer wins. Unsuitable entries are skipped but stay held.
                if (instance.priority > bestPriority || (instance.priority == bestPriority && distance < bestDistance))
                {
                    best = instance.entity;
                    bestPriority = instance.priority;
                    bestDistance = distance;
                }
            }
            return best;
        }

        // The held duelist or enemy; without one, a visible entity of the enemy types becomes the target.
        public GameEntity GetPriorityEnemy()
        {
            GameEntity enemy = GetPriorityEntity("duelist") ?? GetPriorityEntity("enemy");
            // Between scans a failed lookup returns null without scanning.
            if (enemy == null && Time.time >= nextScanTime)
            {
                nextScanTime = Time.time + 0.5f;
                enemy = ScanPriorityEntity("enemy");
                if (enemy != null)
                {
                    Entity.AddTarget(enemy);
                }
            }
            return enemy;
        }

        public GameEntity ScanPriorityEntity(string type)
        {
            Vision vision = GetComponent<Vision>();
            if (vision == null || GetTagTypes(type).Count == 0) return null;

            // Returns the first suitable non-friend in Vision's order, not the nearest.
            foreach (GameEntity entity in vision.GetVisibleEntitiesByRSTag(type, 0f))
            {
                if (!IsFriend(entity) && IsSuitable(type, entity))
                {
                    return entity;
                }
            }
            return null;
        }

        public GameEntity GetPriorityFood()
        {
            // Food and bait scans are not throttled and their results are not held.
            return GetPriorityEntity("food") ?? ScanPriorityEntity("food");
        }

        public GameEntity GetPriorityBait()
        {
            return GetPriorityEntity("bait") ?? ScanPriorityEntity("bait");
        }

        private bool IsSuitable(string type, GameEntity entity)
        {
            switch (type)
            {
                case "food":
                    return InteractionHelper.IsEatable(entity);
                case "bait":
                    return InteractionHelper.IsEnable(entity);
                // Any other tag, such as enemy or duelist, is judged by whether this entity can
                // attack it.
                default:
                    return InteractionHelper.IsAttackable(entity, Entity);
            }
        }

        private List<Instance> Cleanup(string type)
        {
            List<Instance> list = List(type);
            // Drops entries whose entity was destroyed or is inactive in the hierarchy.
            list.RemoveAll(x => x.entity == null || !x.entity.gameObject.activeInHierarchy);
            return list;
        }

        private Instance Find(string type, GameEntity entity)
        {
            return List(type).Find(x => x.entity == entity);
        }

        private List<Instance> List(string type)
        {
            List<Instance> list;
            if (!instances.TryGetValue(type, out list))
            {
                // Creates an empty list on first use, so callers never get null.
                instances[type] = list = new List<Instance>();
            }
            return list;
        }

        private static List<string> TagList(Dictionary<string, List<string>> map, string tag)
        {
            List<string> list;
            if (!map.TryGetValue(tag, out list))
            {
                // This also adds empty lists to the saved dictionaries on a first lookup, so they
                // are saved as well.
                map[tag] = list = new List<string>();
            }
            return list;
        }
    }
}
