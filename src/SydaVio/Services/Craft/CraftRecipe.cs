/*
 * Describes one craft recipe read from an ini section. It holds the required items parsed from
 * "name:count" entries, the instruments the player must hold, a category, a hidden flag, and an
 * optional building and level that must exist before the recipe shows. GetPossibleCraftCount first
 * checks for instruments in the hand container of the player's slot 0, then takes the smallest
 * ratio of inventory count to required count. GetResultItem can roll an upgraded variant of a
 * weapon from the "craftchancing" config, driven by the level of a configured base building. Lock
 * and Unlock only flip the visibility flag, which IsVisible combines with the building check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.Components.Character.Interfaces;
using SydaVio.Main.Helpers;
using UnityEngine;

namespace SydaVio.Services.Craft
{
    public class CraftRecipe
    {
        /// <summary>
        /// Holds the unlocked state. It starts as the negation of the "hidden" key and is then
        /// changed by Lock and Unlock.
        /// </summary>
        private bool isVisible;
        private Item[] requireItems;
        private string category;
        private Item resultItem;
        private string[] instruments;

        private string requireBuilding;
        private int requireBuildingLevel = 0;

        public CraftRecipe(string resultName, IniSectionAccessor section)
        {
            string[] require = section.GetStringArray("require");
            List<Item> items = new List<Item>();
            foreach (var req in require)
            {
                // An entry without a colon means a count of 1. For example, "wood:3" requires 3
                // wood and "rope" requires 1 rope.
                string[] strs = req.Split(':');
                int reqCount = 1;
                string reqItem = strs[0];
                if (strs.Length > 1)
                {
                    reqCount = int.Parse(strs[1]);
                }
                Item item = new Item(reqItem, reqCount);
                items.Add(item);
            }

            requireItems = items.ToArray();
            category = section.GetString("category", "");
            isVisible = !section.GetBool("hidden", false);
            resultItem = new Item(resultName, 1);
            instruments = section.GetStringArray("instrument");
            requireBuilding = section.GetString("requirebuilding", "");
            requireBuildingLevel = section.GetInt("requirebuilding_level", 0);
        }

        public Item GetResultItem(bool processChancing = false)
        {
            // Only items tagged "weapon" or "shooting_weapon" are rolled, and only when the caller
            // passes true. Name lookups use the default false, so they always compare against the
            // base result.
            if (processChancing && (resultItem.Tag == "shooting_weapon" || resultItem.Tag == "weapon"))
            {
                IniSectionAccessor acc = ConfigDatabase.instance.GetSection("craftchancing", resultItem.Tag);
                var building = acc.GetString("building", "");
                var baseEntity = GameController.Service<PlayerBaseService>().GetEntity(building);

                if (baseEntity != null)
                {
                    ILevelInterface li = baseEntity.GetComponent<ILevelInterface>();
                    if (li != null)
                    {
                        // The weights are read from a key named after the building's current
                        // level, such as "level_2", as a comma-separated list of floats. A missing
                        // or empty key skips the roll and returns the base item.
                        string p = acc.GetString("level_" + li.GetLevel(), "");
                        if(!string.IsNullOrEmpty(p))
                         {
                            var probabilityArray = p.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries).Select((x) => (float) float.Parse(x)).ToArray();

                            // The picked index selects a name suffix; index 0 has an empty suffix
                            // and so yields the base name. A suffixed name is used only if the
                            // "items" table has a section for it; otherwise the base item is
                            // returned.
                            int id = RandomHelper.SelectIndexByPriorities(probabilityArray);
                            string[] postfix = new string[] {  "", "_Uncommon", "_Excellent", "_Mythical", "_Magnificent" };

                            if (id > -1 && id < postfix.Length)
                            {
                                if (ConfigDatabase.instance.HaveSection("items", resultItem.Name+postfix[id]))
                                {
                                    return new Item(resultItem.Name+postfix[id], 1);
                                }
                                else
                                {
                                    return resultItem;
                                }
                            }
                        }
                        
                    }
                }
            }
            return resultItem;
        }

        public string GetCategory()
        {
            return category;
        }

        public Item[] GetRequireItems()
        {
            return requireItems;
        }

        public string[] GetRequiredInstruments()
        {
            return instruments;
        }

        public int GetPossibleCraftCount()
        {

            string[] instruments = GetRequiredInstruments();
            // Every listed instrument must be in the hand container. A single missing instrument
            // makes the count 0 whatever the inventory holds.
            if (instruments != null && instruments.Length > 0)
            {
                var player = GameController.instance.playerEntity.GetComponent<SydaVio.Components.Character.PlayerManager>().GetSlot(0);
                var handContainer = player.GetComponent<SydaVio.Components.Character.PlayerHandContainer>();
                for (int i = 0; i < instruments.Length; i++)
                {
                    if (!handContainer.HasInstrument(instruments[i]))
                    {
                        return 0;
                    }
                }
                
            }

            var counts = new List<int>();
            foreach (Item t in requireItems)
            {
                counts.Add(GameController.Service<InventoryService>().GetItemCount(t.Name));
            }

            // The result is the minimum number of whole batches over all ingredients. With 7 wood
            // against 3 needed and 5 rope against 1 needed, the ratios are 2 and 5, so the result
            // is 2. With no required items the loop never runs and int.MaxValue is returned.
            var result = int.MaxValue;
            for (int i = 0; i < counts.Count; i++)
            {
                // counts was filled in the same order as requireItems, so index i pairs each
                // inventory count with its requirement. Integer division drops any remainder.
                var count = counts[i]/requireItems[i].Count;
                if (count < result)
                {
                    result = count;
                }
            }

            return result;
        }

        public bool IsVisible()
        {
            bool showForNeedBuilding = true;
            // With a required building, the recipe shows only once the player base has that entity
            // and its ILevelInterface reports at least requireBuildingLevel. A missing entity or
            // component hides the recipe.
            if (!string.IsNullOrEmpty(requireBuilding))
            {
                showForNeedBuilding = false;
                var baseEntity = GameController.Service<PlayerBaseService>().GetEntity(requireBuilding);
                if (baseEntity != null)
                {
                    ILevelInterface li = baseEntity.GetComponent<ILevelInterface>();
                    if (li != null && li.GetLevel() >= requireBuildingLevel)
                    {
                        showForNeedBuilding = true;
                    }
                }
            }
            return isVisible && showForNeedBuilding;
        }

        public void Lock()
        {
            isVisible = false;
        }

        public void Unlock()
        {
            isVisible = true;
        }
    }
}
