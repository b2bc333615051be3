/*
 * Lets a turret item be placed in the world at the owning hero's position, through Apply or a
 * "Setup" popup entry. Placement creates the entity named in the item's "setup" config string and
 * spends one turret. Outside chests the popup also offers equipping to four gadget slots.
 */
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Interfaces;
using SydaVio.Services;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem.HeroWindow;
using System.Collections.Generic;
using UnityEngine;
namespace SydaVio.Entities.Gadgets
{
    public class TurretGadget : IInventoryAction, IGadgetInterface
    {
        private GameEntity owner;
        private string name;
        public TurretGadget(GameEntity entity, string name)
        {
            owner = entity;
            this.name = name;
        }
        /// <summary>
        /// Always returns true after creating the entity, so the popup always removes one turret
        /// from the clicked slot.
        /// </summary>
        bool SetupTurrel(CharacterEntity hero)
        {
            EntityFactory.CreateInWorld(ConfigDatabase.instance.GetSection("items", name).GetString("setup", ""), hero.transform.position);
            return true;
        }
        void IInventoryAction.ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
        {
            // This entry is inserted at the front, so it heads the menu.
            actionList.Insert(0, new UIDelegatePopupAction("Setup", () => {
                if (SetupTurrel(owner as CharacterEntity))
                {
                    GameController.Service<InventoryService>().RemoveFromSlot(slot.container, slot.transform.GetSiblingIndex(), 1);
                }
            }));
            if (!isChest)
            {
                for (int i = 0; i < 4; i++)
                {
                    // The loop index is copied so each closure keeps its own gadget slot number
                    // from 0 to 3.
                    int num = i;
                    actionList.Add(new UIDelegatePopupAction(T._("_MENU_EQUIP_GADGET_" + i.ToString()), () => {
                        GameController.Service<UIWindowServices>().GetWindow<UI.UISystem.Gadgets.UIGadgetWindow>().GetControl<UIGadgetController>().Equip(slot.GetItem(), num);
                    }));
                }
            }
        }

        /// <summary>
        /// Spends one turret by name from anywhere in the inventory, not from a given slot, and
        /// then places it. index and ignoreRemove are not used.
        /// </summary>
        public bool Apply(int index, bool ignoreRemove = false)
        {
            GameController.Service<InventoryService>().RemoveItems(name, 1);
            return SetupTurrel(owner as CharacterEntity);
        }
    }
}
