/*
 * Lets a trap item be placed in the world at the owning hero's position, or baited with a held
 * item. Placement, through Apply or the "use" popup entry, creates the entity named by the item's
 * "setup" config string and spends one trap. Baiting pairs "bait" with "baitresult" by position:
 * choosing a held bait spends one bait and one trap, then gives the matching result item. Outside
 * chests the popup also offers equipping to four gadget slots.
 */
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Interfaces;
using SydaVio.Services;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem.HeroWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace SydaVio.Entities.Gadgets
{
    public class TrapGadget : IInventoryAction, IGadgetInterface
    {
        private GameEntity owner;
        private string name;
        public TrapGadget(GameEntity entity, string name)
        {
            owner = entity;
            this.name = name;
        }
        /// <summary>
        /// Creates the setup entity at the hero's current position and returns true in every case,
        /// so the popup always removes the trap after placing it.
        /// </summary>
        bool SetupTrap(CharacterEntity hero)
        {
            EntityFactory.CreateInWorld(ConfigDatabase.instance.GetSection("items", name).GetString("setup", ""), hero.transform.position);
            return true;
        }
        void IInventoryAction.ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
        {
            // This entry is inserted first, so the bait entries inserted after it end up above it.
            actionList.Insert(0, new UIDelegatePopupAction("_MENU_GADGET_USE", () => {
                if (SetupTrap(owner as CharacterEntity))
                {
                    GameController.Service<InventoryService>().RemoveFromSlot(slot.container, slot.transform.GetSiblingIndex(), 1);
                }
            }));
            // Names and display texts are kept in parallel lists, with one entry per distinct held
            // bait kind.
            List<string> strings = new List<string>();
            List<string> stringesRus = new List<string>();

            // bait[i] pairs with baitresult[i]. A bait found at index 1 of bait yields
            // baitresult[1].
            string[] baits = ConfigDatabase.instance.GetSection("items", name).GetStringArray("bait");
            string[] baitresults = ConfigDatabase.instance.GetSection("items", name).GetStringArray("baitresult");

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
                actionList.Insert(0, new UIDelegatePopupAction("Bait "+ stringesRus[i], () => {
                    // The bait is removed by name from anywhere in the inventory, while the trap
                    // is removed from the clicked slot.
                    GameController.Service<InventoryService>().RemoveItems(value,1); 
                    GameController.Service<InventoryService>().RemoveFromSlot(slot.container, slot.transform.GetSiblingIndex(), 1);
                    // If traps remain in the slot, the result is added to the same container as a
                    // separate item; if the slot emptied, the result takes that slot. For a stack
                    // of 3 traps the result goes elsewhere, and for a stack of 1 it fills the
                    // freed slot.
                    if (GameController.Service<InventoryService>().GetSlotCount(slot.container, slot.transform.GetSiblingIndex()) > 0)
                        GameController.Service<InventoryService>().AddItem(baitresults[Array.IndexOf(baits, value)], 1, null, slot.container);
                    else
                        GameController.Service<InventoryService>().grids[slot.container].SetItemWithEvent(slot.transform.GetSiblingIndex(), new Item(baitresults[Array.IndexOf(baits, value)],1));
                }));
            }

            if (!isChest)
            {
                for (int i = 0; i < 4; i++)
                {
                    int num = i;
                    actionList.Add(new UIDelegatePopupAction(T._("_MENU_EQUIP_GADGET_" + i.ToString()), () => {
                        GameController.Service<UIWindowServices>().GetWindow<UI.UISystem.Gadgets.UIGadgetWindow>().GetControl<UIGadgetController>().Equip(slot.GetItem(), num);
                    }));
                }
            }
        }

        /// <summary>
        /// Removes one trap by name before placing it. index and ignoreRemove are not used.
        /// </summary>
        public bool Apply(int index, bool ignoreRemove = false)
        {
            GameController.Service<InventoryService>().RemoveItems(name, 1);
            return SetupTrap(owner as CharacterEntity);
        }
    }
}
