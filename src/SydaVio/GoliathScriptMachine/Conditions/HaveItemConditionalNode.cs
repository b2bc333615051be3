/*
 * Checks a list of inventory requirements against InventoryService counts, and every entry must
 * hold for the check to pass. With Not set, each entry's test flips to the item being below its
 * requirement, so the check passes only when no entry is met. An empty list passes either way.
 */
using SydaVio.Entities.Player;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.GoliathScriptMachine.Actions;
using SydaVio.Core;
using SydaVio.Services;
using System;

namespace SydaVio.GoliathScriptMachine.Conditions
{
    class HaveItemConditionalNode : QuestPackNode
    {
                   
        public override bool Check()
        {
            bool invert = this.GetValue("Not", "") == "true";
            object[] data = GetArrayValueMeta("items");
            for (int i = 0; i < data.Length; i++)
            {
                string value = data[i] as string;
                if (value != null)
                {
                    // Splitting on ':' with empty parts removed means "ore:3" requires at least 3
                    // and "ore" requires at least 1. Entries with more parts, and entries that are
                    // not strings, are ignored.
                    string[] item = value.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!invert)
                    {
                        if (item.Length == 2 && GameController.Service<InventoryService>().GetItemCount(item[0]) < int.Parse(item[1])) { return false; }
                        if (item.Length == 1 && GameController.Service<InventoryService>().GetItemCount(item[0]) <= 0) { return false; }
                    }
                    else
                    {
                        if (item.Length == 2 && GameController.Service<InventoryService>().GetItemCount(item[0]) >= int.Parse(item[1])) { return false; }
                        if (item.Length == 1 && GameController.Service<InventoryService>().GetItemCount(item[0]) > 0) { return false; }
                    }

                }

            }
            return true;
        }
    }
}
