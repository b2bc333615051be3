/*
 * Parses compact text used in config data: numeric ranges such as "2-5" and lootset strings such
 * as "gold:5-10%30,bone". ParseLootset rolls each entry's chance and count into a name-to-count
 * dictionary. ParseLootsetToItems turns that dictionary into Item stacks. It swaps any name that
 * has a drop sequence for the sequence's next item and splits large counts into several smaller
 * stacks.
 */
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.Helpers;
using SydaVio.Services.DropSequence;
using UnityEngine;

namespace SydaVio.Helpers {
    public class ParseHelper {
        public static void ParseMinMaxInt(string data, out int a1, out int a2)
        {
            // '~' is preferred when present so negative bounds can be written, as in "-3~-1". With
            // the '-' splitter a negative number would itself be cut apart.
            char splitter = '~';
            if (data.IndexOf(splitter) < 0)
                splitter = '-';
            string[] minmaxarr = data.Split(splitter);
            // "4" yields 4 and 4. With two parts the first is the minimum, and any third part is
            // ignored.
            if (minmaxarr.Length == 1)
            {
                a1 = int.Parse(minmaxarr[0]);
                a2 = a1;
            }
            else {
                a1 = int.Parse(minmaxarr[0]);
                a2 = int.Parse(minmaxarr[1]);
            }
        }

        public static void ParseMinMaxFloat(string data, out float a1, out float a2, char splitter = '-')
        {
            // Empty pieces are dropped, so a doubled splitter such as "1--2" still gives 1 and 2.
            string[] minmaxarr = data.Split(new char[]{splitter}, System.StringSplitOptions.RemoveEmptyEntries);
            if (minmaxarr.Length == 1)
            {
                // Parses with the invariant culture, allowing only a sign and a decimal point:
                // "1.5" parses, while "1,5", "1e3" and surrounding spaces throw.
                a1 = float.Parse(minmaxarr[0], System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
                a2 = a1;
            }
            else {
                a1 = float.Parse(minmaxarr[0], System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
                a2 = float.Parse(minmaxarr[1], System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Same parsing as the out-parameter overload, returned as a FloatRange of the two values.
        /// </summary>
        public static FloatRange ParseMinMaxFloat(string data, char splitter = '-') {
            string[] minmaxarr = data.Split(new char[]{splitter}, System.StringSplitOptions.RemoveEmptyEntries);
            float a1, a2;
            if (minmaxarr.Length == 1)
            {
                a1 = float.Parse(minmaxarr[0], System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
                a2 = a1;
            }
            else {
                a1 = float.Parse(minmaxarr[0], System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
                a2 = float.Parse(minmaxarr[1], System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
            }
            return new FloatRange(a1,a2);
        }

        /// <summary>
        /// Entries are comma-separated. "name" adds one, "name:n" adds n, and "name:a-b" or
        /// "name:a~b" adds a random count from a to b inclusive. A "%c" suffix keeps the entry only
        /// when its c-percent roll succeeds. Repeated names add up: "bone,bone:2" gives bone 3.
        /// </summary>
        public static Dictionary<string, int> ParseLootset(string lootset) {
            Dictionary<string, int> itemDict = new Dictionary<string, int>();

            string[] buffer = lootset.Split(new char[]{',' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in buffer) {
                if (item.IndexOf(":") > -1)
                {
                    string[] minmaxArr = item.Split(':');

                    string key = minmaxArr[0];

                    string[] countquantity = minmaxArr[1].Split('%');

                    int chance = 100;
                    if (countquantity.Length > 1)
                    {
                        // A chance that is not an integer falls back to 100, the same as having no
                        // suffix.
                        if (!int.TryParse(countquantity[1], out chance))
                        {
                            chance = 100;
                        }
                    }

                    int min = 0;
                    int max = 0;
                    ParseMinMaxInt(countquantity[0], out min, out max);
                    // When the roll fails the name is not added at all, so the dictionary holds
                    // only names that passed their roll.
                    if (MathfHelper.Chance(chance))
                    {
                        if (!itemDict.ContainsKey(key))
                        {
                            itemDict.Add(key, 0);
                        }
                        itemDict[key] += Random.Range(min, max + 1);
                    }
                }
                else {
                    if (!itemDict.ContainsKey(item))
                    {
                        itemDict.Add(item, 0);
                    }

                    itemDict[item] += 1;
                }
            }

            return itemDict;
        }

        /// <summary>
        /// Each rolled name becomes one Item, or the next item of its drop sequence, whose own
        /// count replaces the rolled one. The counts are then split into stacks.
        /// </summary>
        public static Item[] ParseLootsetToItems(string set) {

            List<Item> itemsO = new List<Item>();

            foreach (var item in ParseLootset(set))
            {
                string itemName = item.Key;
                if (GameController.Service<DropSequenceService>().HaveSequence(itemName))
                {
                    itemsO.Add(GameController.Service<DropSequenceService>().GetNextItem(itemName));
                }
                else
                {
                    itemsO.Add(new Item(item.Key, item.Value));
                }
            }

            List<Item> items = new List<Item>();

            foreach (Item item in itemsO)
            {
                // Money is split more coarsely than other items: under 10 stays one stack, 10 to
                // 49 becomes two halves (25 gives 12 and 13), and 50 or more is cut into thirds.
                if (item.GetString("tag") == "money")
                {
                    if (item.Count < 10)
                    {
                        items.Add(item);
                    }
                    else if (item.Count < 50)
                    {
                        int c1 = (item.Count / 2);
                        int c2 = c1;
                        int c3 = item.Count - c1;
                        // Each new stack gets its own copy of the item data, so the stacks do not
                        // share one Hashtable.
                        items.Add(new Item(item.Name, c2, new System.Collections.Hashtable(item.data)));
                        items.Add(new Item(item.Name, c3, new System.Collections.Hashtable(item.data)));
                    }
                    else
                    {
                        // Pieces of count/3 are taken while the rest exceeds that size, and the
                        // remainder becomes the last stack: 50 gives 16, 16, 16 and 2, and 9 gives
                        // 3, 3 and 3.
                        int rest = item.Count;
                        int divider = rest / 3;
                        while (rest > divider)
                        {
                            items.Add(new Item(item.Name, divider, new System.Collections.Hashtable(item.data)));
                            rest -= divider;
                        }
                        items.Add(new Item(item.Name, rest, new System.Collections.Hashtable(item.data)));
                    }
                }
                else
                {
                    // Other items: 0 or 1 stays as it is, 2 becomes 1 and 1, and 3 or more uses
                    // the thirds split, so 7 gives 2, 2, 2 and 1.
                    if (item.Count < 2)
                    {
                        items.Add(item);
                    }
                    else if (item.Count < 3)
                    {
                        int c1 = (item.Count / 2);
                        int c2 = c1;
                        int c3 = item.Count - c1;
                        items.Add(new Item(item.Name, c2, new System.Collections.Hashtable(item.data)));
                        items.Add(new Item(item.Name, c3, new System.Collections.Hashtable(item.data)));
                    }
                    else
                    {
                        int rest = item.Count;
                        int divider = rest / 3;
                        while (rest > divider)
                        {
                            items.Add(new Item(item.Name, divider, new System.Collections.Hashtable(item.data)));
                            rest -= divider;
                        }
                        items.Add(new Item(item.Name, rest, new System.Collections.Hashtable(item.data)));
                    }
                }
            }

            return items.ToArray();
        }
    }
}
