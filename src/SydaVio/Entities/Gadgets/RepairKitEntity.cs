/*
 * Restores the owning character's health by a configured percentage of its maximum, through Apply
 * or a "Repair Mech" popup entry. Outside chests it also offers equipping to four gadget slots.
 * Apply refuses characterClass 0 and 1, while the popup offers repair for any class above 0. Both
 * paths need health below maximum. The amount comes from the item's "hpcount", scaled by
 * HealthComponent.MaxAmount and rounded.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Interfaces;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.UI.FloatDamage;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem.HeroWindow;
using System.Collections.Generic;
using UnityEngine;
namespace SydaVio.Entities.Gadgets
{
    public class RepairKitEntity : IGadgetInterface, IInventoryAction
    {
        private GameEntity owner;
        private string name;

        public RepairKitEntity(GameEntity entity, string name)
        {
            owner = entity;
            this.name = name;
        }

        public bool Apply(int index, bool ignoreRemove = false)
        {
            // This is a direct cast, so a non-character owner throws.
            CharacterEntity character = (CharacterEntity)owner;
            // Classes 0 and 1 get a refusal card, and the method returns false.
            if(character.characterClass <= 1)
            {
                Item testitem = new Item(name, 1, null);
                GameController.Service<NotificationService>().ShowCard(testitem.GetTextName(), "_GADGET_CAN_NOT_USED_CHARACTED", testitem.GetItemIconForInventoryPath(), Main.Services.NotificationCard.ePriority.LOW);
                return false;
            }
            if (!character.GetComponent<HealthComponent>().IsMaxAmount())
            {
                // The sound plays before the amount is computed, and only when health is below
                // maximum.
                AudioHelper.PostEvent("Play_MechHeal");

                float hpValue = GameController.instance.database.GetSection("items", name).GetFloat("hpcount", 0);
                // For example, hpcount 30 with MaxAmount 500 gives 30 / 100 * 500 = 150.
                hpValue = hpValue/ 100 * character.GetComponent<HealthComponent>().MaxAmount;
                hpValue = Mathf.RoundToInt(hpValue);

                character.SendMessage("Increase", hpValue, SendMessageOptions.DontRequireReceiver);
                GameController.Service<FloatDamageController>().Show(owner, owner.transform.position + owner.height * Vector3.up, Color.green, "+" + hpValue);

                // With ignoreRemove, the heal still happens, but the method returns false and
                // spends no item.
                if (ignoreRemove) return false;

                GameController.Service<InventoryService>().RemoveItems(name, 1);
            }
            else
            {
                // At full health only the refusal card is shown, and the method still reaches
                // return true below.
                Item testitem = new Item(name, 1, null);
                GameController.Service<NotificationService>().ShowCard(testitem.GetTextName(), "_GADGET_CAN_NOT_USED_CHARACTED", testitem.GetItemIconForInventoryPath(), Main.Services.NotificationCard.ePriority.LOW);

            }
            return true;
        }
        void IInventoryAction.ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
        {
            if ((owner as CharacterEntity).characterClass > 0)
            {
                if (!(owner as CharacterEntity).GetComponent<HealthComponent>().IsMaxAmount())
                {
                    actionList.Insert(0, new UIDelegatePopupAction("Repair Mech", () => {
                        AudioHelper.PostEvent("Play_MechHeal");

                        // Here the amount is computed at click time, so it uses MaxAmount as it is
                        // then.
                        float hpValue = GameController.instance.database.GetSection("items", name).GetFloat("hpcount", 0);
                        hpValue = hpValue / 100 * (owner as CharacterEntity).GetComponent<HealthComponent>().MaxAmount;
                        hpValue = Mathf.RoundToInt(hpValue);

                        (owner as CharacterEntity).GetComponent<HealthComponent>().Increase(hpValue);
                        // One kit is taken from the clicked slot, located by container and sibling
                        // index rather than by name.
                        GameController.Service<InventoryService>().RemoveFromSlot(slot.container, slot.transform.GetSiblingIndex(), 1);
                    }));
                }
            }
            if (!isChest)
            {
                for (int i = 0; i < 4; i++)
                {
                    // The loop index is copied so each closure keeps its own gadget slot number.
                    int num = i;
                    actionList.Add(new UIDelegatePopupAction(T._("_MENU_EQUIP_GADGET_" + i.ToString()), () => {
                        GameController.Service<UIWindowServices>().GetWindow<UI.UISystem.Gadgets.UIGadgetWindow>().GetControl<UIGadgetController>().Equip(slot.GetItem(), num);
                    }));
                }
            }
        }
    }
}
