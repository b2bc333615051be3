/*
 * Adds entries to an inventory item's popup menu for item kinds held in the inventory. There is
 * one "Wear" entry for each distinct kind found anywhere in the inventory grids that the item's
 * config lists under "resource". Choosing an entry spends one of that held item and one of the
 * clicked item, then puts the matching "result" item into the clicked slot. The "resource" and
 * "result" arrays pair up by position.
 */
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Interfaces;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem.HeroWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SydaVio.Entities.Gadgets
{
    public class DrontCollar : IInventoryAction
    {
        private GameEntity owner;
        private string name;
        public DrontCollar(GameEntity entity, string name)
        {
            owner = entity;
            this.name = name;
        }

        void IInventoryAction.ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
        {

            // Names and their display texts are kept in parallel lists. A name is added only once,
            // however many stacks hold it, so each kind gets a single menu entry.
            List<string> strings = new List<string>();
            List<string> stringesRus = new List<string>();

            // resource[i] pairs with result[i]. If the chosen name sits at index 1 of resource,
            // the item given is result[1].
            string[] baits = ConfigDatabase.instance.GetSection("items", name).GetStringArray("resource");
            string[] baitresults = ConfigDatabase.instance.GetSection("items", name).GetStringArray("result");

            foreach (var item in GameController.Service<InventoryService>().grids)
            {
                Item[] items = item.Value.GetItems();

                foreach (var el in items)
                {
                    if (el != null && el.Count > 0)
                    {
                        if (baits.Contains(el.Name))
                        {
                            if (!strings.Contains(el.Name))
                            {
                                strings.Add(el.Name);
                                stringesRus.Add(el.GetTextName());
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < strings.Count; i++)
            {
                string value = strings[i];
                // Each entry is inserted at the front, so the entries end up in reverse order of
                // discovery, above whatever the list already held. The name is copied into value
                // so each closure keeps its own.
                actionList.Insert(0, new UIDelegatePopupAction("Wear " + stringesRus[i], () => {
                    GameController.Service<InventoryService>().RemoveItems(value, 1);
                    GameController.Service<InventoryService>().RemoveFromSlot(slot.container, slot.transform.GetSiblingIndex(), 1);
                    // The result replaces whatever is in the clicked slot at click time, however
                    // many items were left there.
                    GameController.Service<InventoryService>().grids[slot.container].SetItemWithEvent(slot.transform.GetSiblingIndex(), new Item(baitresults[Array.IndexOf(baits, value)], 1));
                }));
            }
        }
    }
}
