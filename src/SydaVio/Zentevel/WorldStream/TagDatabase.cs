/*
 * Indexes world entities by tag so other code can test for a tag, fetch matching entries or find a
 * position. It keeps two separate dictionaries: one for SpaceStorage records, keyed by their
 * "tags" entries and their type string, and one for GameObjects, keyed by their game entity tags
 * and their name. Each Add has a matching Remove, which must get the same object to undo it.
 * Position lookups check the storage index before the GameObject index.
 */
using System;
using System.Collections.Generic;
using SydaVio.Extensions;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Zentevel.WorldStream
{
    public class TagDatabase
    {
        /// <summary>
        /// A storage added twice sits in a list twice, because Add does not check for an existing
        /// entry.
        /// </summary>
        private Dictionary<string, List<SpaceStorage>> hashStorages;
        /// <summary>
        /// Tags and GameObject names share one key space, so a name equal to a tag merges both into
        /// one list.
        /// </summary>
        private Dictionary<string, List<GameObject>> hashLoaded;
        
        public TagDatabase()
        {
            hashStorages = new Dictionary<string, List<SpaceStorage>>();
            hashLoaded = new Dictionary<string, List<GameObject>>();
        }

        public void AddEntity(GameObject entity)
        {
            // Objects without a game entity are ignored entirely and are not even indexed by name.
            var objectTag = entity.GetGameEntity();
            if(objectTag == null) return;
            var tags = objectTag.GetTags();
            foreach (var tag in tags)
            {
                if (!String.IsNullOrEmpty(tag))
                {
                    if(!hashLoaded.ContainsKey(tag))
                        hashLoaded.Add(tag, new List<GameObject>());
                    hashLoaded[tag].Add(entity);
                }
            }
            if(!hashLoaded.ContainsKey(entity.name))
                hashLoaded.Add(entity.name, new List<GameObject>());
            hashLoaded[entity.name].Add(entity);
        }

        public Vector3 GetTagPosition(string tag)
        {
            if (hashStorages.ContainsKey(tag) && hashStorages[tag].Count > 0)
            {
                // Returns the position of the first entry registered under the tag, and storages
                // win over loaded objects. An unknown or empty tag yields Vector3.zero, which
                // looks the same as a real origin position.
                return hashStorages[tag][0].GetPosition();
            }
            else if (hashLoaded.ContainsKey(tag) && hashLoaded[tag].Count > 0)
            {
                return hashLoaded[tag][0].transform.position;
            }

            return Vector3.zero;
        }

        public string[] GetTagsFromStorage(SpaceStorage storage)
        {
            // Yields null when the value is not a string array, and both AddEntity and
            // RemoveEntity then treat the storage as having no tags.
            return storage.GetObject("tags") as string[];
        }
        
        public void AddEntity(SpaceStorage storage)
        {
            var tags = GetTagsFromStorage(storage);
             if (tags != null)
             {
                foreach (var tag in tags)
                {
                    if (!String.IsNullOrEmpty(tag))
                    {
                        if (!hashStorages.ContainsKey(tag))
                            hashStorages.Add(tag, new List<SpaceStorage>());
                        hashStorages[tag].Add(storage);
                    }
                }
            }

            // The storage is also filed under its type, even when it has no tags.
            var type = storage.GetString("type", "");
            if(!hashStorages.ContainsKey(type))
                hashStorages.Add(type, new List<SpaceStorage>());
            hashStorages[type].Add(storage);
        }

        public void RemoveEntity(GameObject entity)
        {
            var objectTag = entity.GetGameEntity();
            if(objectTag == null) return;
            var tags = objectTag.GetTags();
            foreach (var tag in tags)
            {
                if (!String.IsNullOrEmpty(tag))
                {
                    // A missing key gets an empty list before Remove, so removing an unknown
                    // entity leaves empty entries behind instead of failing.
                    if(!hashLoaded.ContainsKey(tag))
                        hashLoaded.Add(tag, new List<GameObject>());
                    // List.Remove drops only the first occurrence, so an entity added twice needs
                    // two removals.
                    hashLoaded[tag].Remove(entity);
                }
            }
            if(!hashLoaded.ContainsKey(entity.name))
                hashLoaded.Add(entity.name, new List<GameObject>());
            hashLoaded[entity.name].Remove(entity);
        }
        
        public void RemoveEntity(SpaceStorage storage)
        {
            var tags = GetTagsFromStorage(storage);
            if (tags != null)
            {
                foreach (var tag in tags)
                {
                    if (!String.IsNullOrEmpty(tag))
                    {
                        if (!hashStorages.ContainsKey(tag))
                            hashStorages.Add(tag, new List<SpaceStorage>());
                        hashStorages[tag].Remove(storage);
                    }
                }
            }

            var type = storage.GetString("type", "");
            if(!hashStorages.ContainsKey(type))
                hashStorages.Add(type, new List<SpaceStorage>());
            hashStorages[type].Remove(storage);
        }

        public bool IsTagExists(string tag)
        {
            // Empty lists left behind by removals count as absent.
            return (hashStorages.ContainsKey(tag) && hashStorages[tag].Count > 0) ||
                   (hashLoaded.ContainsKey(tag) && hashLoaded[tag].Count > 0);
        }

        public List<GameObject> GetObjectsByTag(string tag)
        {
            if (hashLoaded.ContainsKey(tag))
            {
                // The stored list itself is returned, so a caller that modifies it changes the
                // index. An unknown tag gets a new list that is not stored.
                return hashLoaded[tag];
            }
            else
                return new List<GameObject>();
        }
        
        public List<SpaceStorage> GetStoragesByTag(string tag)
        {
            if (hashStorages.ContainsKey(tag))
            {
                return hashStorages[tag];
            }
            else
                return new List<SpaceStorage>();
        }
        
        
    }
    
}
