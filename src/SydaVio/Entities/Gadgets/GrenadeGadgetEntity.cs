/*
 * Gives a grenade item gadget and popup behaviour. Applying it starts the grenade visualizer on
 * the player's current character with the given index, and its popup appends four labelled
 * entries.
 */
using System.Collections.Generic;
using SydaVio.Components.Character;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Main.Interfaces;
using SydaVio.Extensions.Components.Inventory;
namespace SydaVio.Entities.Gadgets
{
    public class GrenadeGadgetEntity : IGadgetInterface, IInventoryAction
    {
        private readonly GameEntity _source;
        private readonly string _name;
        private Item item;
        public GrenadeGadgetEntity(GameEntity entity, string name)
        {
            _source = entity;
            _name = name;
        }

        /// <summary>
        /// Skips the visualizer when the current character has no GrenadeModeVisualizer, and
        /// returns false in both cases.
        /// </summary>
        public bool Apply(int index, bool ignoreRemove = false)
        {
            GrenadeModeVisualizer grenademode = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<GrenadeModeVisualizer>();
            if (grenademode != null) grenademode.StartGrenadeVisualizer(index);
            return false;
        }
        public void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
        {
            // The labels run from 0 to 3, taken from the loop index.
            for (int i = 0; i < 4; i++)
            {
                int num = i;
                actionList.Add(new UIDelegatePopupAction("Eqiup Gadget Slot " + i, () => {
                }));
            }
        }
    }
}
