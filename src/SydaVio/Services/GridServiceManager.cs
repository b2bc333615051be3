/*
 * Keeps named inventory grids in a dictionary, creating each one on first request and optionally
 * filling it from an XML item list. It saves and restores all grids through the game's save
 * hashtables. ShuffleSet builds a random stock for a target grid: it reads a list of source grids,
 * skips those the player's level or unlocked worlds do not allow, pulls each through GetGrid from
 * data/config/trade/, and copies a random subset of their items. Because GetGrid caches its grids,
 * each source grid is read from XML only once and afterwards persists through Serialize and
 * Deserialize.
 */
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Profile;
using SydaVio.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace SydaVio.Services
{
    public class GridServiceManager : BaseService
    {
        private Dictionary<string, InventoryGrid> _hash;
        /// <summary>
        /// The slot count given to every grid this service creates, and the default cap for
        /// ShuffleSet.
        /// </summary>
        const int size = 40;

        public GridServiceManager()
        {
            _hash = new Dictionary<string, InventoryGrid>();
        }

        public GridServiceManager(Dictionary<string, InventoryGrid> data)
        {
            _hash = data;
        }

        public void ShuffleSet(InventoryGrid grid, string xmlPath, int maxCount = size)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = new XmlDummyResolver();
            document.Load(xmlPath);

            List<Item> items = new List<Item>();
            XmlNodeList gridsNode = document.DocumentElement.SelectNodes("grid");

            foreach (XmlNode supplGrid in gridsNode)
            {
                // A grid without a requireLevel attribute defaults to 0 and so passes at any
                // player level.
                int levelFiler = (int)supplGrid.GetFloatAttribute("requireLevel", 0);
                bool levelFlag = levelFiler <= (GameController.instance.playerEntity.levelManager.GetLevel());
                if (!levelFlag)
                    continue;

                // A requireUnlocked value of 0, or no attribute, means there is no world
                // requirement. Any other value must name a world unlocked in the current profile.
                int worldFilter = Mathf.RoundToInt(supplGrid.GetFloatAttribute("requireUnlocked", 0));
                bool worldFlag = worldFilter == 0 || UserProfileManager.GetInstance().GetCurrentProfile().IsWorldUnlocked(worldFilter);
                if (!worldFlag)
                    continue;

                // The name attribute serves both as the cache key and as the file name under
                // data/config/trade/, so repeated names resolve to one shared grid.
                InventoryGrid gridinv = GetGrid(supplGrid.GetStringAttribute("name", ""), "data/config/trade/" + supplGrid.GetStringAttribute("name", "") + ".xml");

                foreach (Item it in gridinv.GetItems())
                {
                    if (it != null)
                    {
                        items.Add(it);
                    }
                }
            }

            System.Random rand = new System.Random();
            // Ordering by a fresh random number per item shuffles the list.
            items = items.OrderBy(c => rand.Next()).ToList();

            // Picks between half and all of the collected items, with an exclusive upper bound.
            // For example, 50 items give 25..49; because that exceeds 30, the count is redrawn in
            // 20..29 and then capped at maxCount. With no items, the range is 0..0 and the grid
            // ends up empty.
            int count = UnityEngine.Random.Range(items.Count / 2, items.Count);
            if (count > 30) count = UnityEngine.Random.Range(20, 30);
            if (count > maxCount) count = maxCount;

            // Clearing first means the target holds only the new selection, placed in slots 0 to
            // count-1.
            grid.Clear();

            for (int i = 0; i < count; i++)
            {
                grid.SetItem(i, items[i]);
            }
        }

        public InventoryGrid GetGrid(string guid, string xmlPath = null, int defaultIntData = 0)
        {
            // A missing or empty xmlPath, or a file that does not exist, still creates and caches
            // an empty grid. Later calls for the same guid then return that grid without trying to
            // load it.
            if (!_hash.ContainsKey(guid))
            {
                var newGrid = new InventoryGrid(size, guid);

                if (!string.IsNullOrEmpty(xmlPath))
                {
                    if (File.Exists(PathUtils.GetPath(xmlPath)))
                    {
                        LoadFromXml(xmlPath, newGrid, defaultIntData);
                    }
                }

                _hash.Add(guid, newGrid);
            }

            return _hash[guid];
        }

        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            Hashtable saveHash = new Hashtable();

            foreach (KeyValuePair<string, InventoryGrid> keyValuePair in _hash)
            {
                Hashtable itemData = new Hashtable();
                keyValuePair.Value.Save(itemData);

                saveHash.Add(keyValuePair.Key, itemData);
            }

            // Each grid saves into its own hashtable, and these are stored under their keys in one
            // table at "grid_service".
            data["grid_service"] = saveHash;
        }

        public static GridServiceManager Deserialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            // Expects the "grid_service" table written by Serialize. Each grid is rebuilt at the
            // fixed size and filled through Load.
            Hashtable hash = data["grid_service"] as Hashtable;
            Dictionary<string, InventoryGrid> newGrids = new Dictionary<string, InventoryGrid>();
            
            foreach (DictionaryEntry entry in hash)
            {
                string key = entry.Key as string;
                Hashtable dt = entry.Value as Hashtable;

                InventoryGrid grid = new InventoryGrid(size, key);
                grid.Load(dt);

                newGrids.Add(key, grid);
            }

            return new GridServiceManager(newGrids);
        }

        public void LoadFromXml(string xmlPath, InventoryGrid grid, int defaultIntData = 0)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = new XmlDummyResolver();
            document.Load(PathUtils.GetPath(xmlPath));

            // intData is set to the caller's default before any items are read.
            grid.intData = defaultIntData;

            XmlNodeList itemsNode = document.DocumentElement.SelectNodes("grid/item");

            foreach (XmlNode itemNode in itemsNode)
            {
                // The count defaults to 1. Entries with no name, or with a count of zero or less,
                // are skipped.
                int count = int.Parse(itemNode.GetStringAttribute("count", "1"));
                string name = itemNode.GetStringAttribute("name", "");

                if (!string.IsNullOrEmpty(name) && count > 0)
                {
                    grid.AddItem(new Item(name, count));
                }
            }
        }
    }
}
