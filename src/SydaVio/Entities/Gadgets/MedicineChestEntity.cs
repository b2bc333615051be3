/*
 * Heals or harms the owning character by a configured percentage of its maximum health, either
 * through Apply or through a "use" entry in the item's popup. Both paths read "hpcount" from the
 * item's config, scale it by HealthComponent.MaxAmount and round it. Both act only for
 * characterClass 0, and only when health is below maximum or the value is negative. Each use
 * raises the GADGET_USE quest event and a global event named after the item. Outside chests the
 * popup also offers equipping to four gadget slots.
 */
using SydaVio.Entities.Player;
using SydaVio.Core;
using SydaVio.Components.Character;
using SydaVio.UI.FloatDamage;
using SydaVio.Extensions.Components.Inventory;
using UnityEngine;
using System.Collections.Generic;
using SydaVio.UI.Inventory;
using System;
using SydaVio.Main.Interfaces;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using SydaVio.Services;
namespace SydaVio.Entities.Gadgets
{
    public class MedicineChestEntity : IGadgetInterface, IInventoryAction
    {
        private GameEntity owner;
        private string name;

        public MedicineChestEntity(GameEntity entity, string name)
        {
            owner = entity;
            this.name = name;
        }
        public bool Apply(int index, bool ignoreRemove = false)
        {
            // This is a direct cast, so an owner that is not a CharacterEntity throws here.
            CharacterEntity character = (CharacterEntity)owner;
            float hpValue = GameController.instance.database.GetSection("items", name).GetFloat("hpcount", 0);
            // Converts percent to points: hpcount 25 with MaxAmount 200 gives 25 / 100 * 200 = 50.
            // Float division keeps fractions until the rounding below.
            hpValue = hpValue / 100 * character.GetComponent<HealthComponent>().MaxAmount;
            hpValue = Mathf.RoundToInt(hpValue);
            // A negative value is applied even at full health, since it lowers health instead of
            // raising it.
            if (character.characterClass == 0 && (!character.GetComponent<HealthComponent>().IsMaxAmount() || hpValue < 0))
            {
                GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("GADGET_USE", new string[] { name });
                GlobalEvents.Execute("GADGET_USE_" + name.ToUpper());
                if (hpValue > 0)
                {
                    AudioHelper.PostEvent("Play_HeroHeal");
                    // Healing is sent through SendMessage to the character's Increase receivers.
                    // For the example above, the floating text shows "+50".
                    character.SendMessage("Increase", hpValue, SendMessageOptions.DontRequireReceiver);
                    GameController.Service<FloatDamageController>().Show(owner, owner.transform.position + owner.height * Vector3.up, Color.green, "+" + hpValue);

                }
                else
                {
                    // Decrease takes a positive amount, so the negative value is negated. The
                    // floating text shows the value with its minus sign.
                    character.GetComponent<HealthComponent>().Decrease(-hpValue, null);
                    GameController.Service<FloatDamageController>().Show(owner, owner.transform.position + owner.height * Vector3.up, Color.red, hpValue.ToString());
                }

                // ignoreRemove lets the caller apply the effect without spending an item.
                // Otherwise one item is removed by name from the inventory, not from a given slot.
                if (!ignoreRemove)
                {
                    GameController.Service<InventoryService>().RemoveItems(name, 1);
                }

                return true;
            }
            else
            {
                // A throwaway Item is built only to supply the display name and icon for the
                // refusal card, after which the method returns false.
                Item testitem = new Item(name, 1, null);
                GameController.Service<NotificationService>().ShowCard(testitem.GetTextName(), "_GADGET_CAN_NOT_USED_CHARACTED", testitem.GetItemIconForInventoryPath(), Main.Services.NotificationCard.ePriority.LOW);
                return false;
            }
        }

        void IInventoryAction.ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
        {
            if ((owner as CharacterEntity).characterClass == 0)
            {
                // The amount is fixed when the menu is built and captured by the closure, so a
                // MaxAmount change before the click does not rescale it.
                float hpValue = GameController.instance.database.GetSection("items", name).GetFloat("hpcount", 0);
                hpValue = hpValue / 100 * (owner as CharacterEntity).GetComponent<HealthComponent>().MaxAmount;
                hpValue = Mathf.RoundToInt(hpValue);
                if (!(owner as CharacterEntity).GetComponent<HealthComponent>().IsMaxAmount() || hpValue <0)
                {
                    actionList.Insert(0, new UIDelegatePopupAction("_MENU_GADGET_USE", () => {
                        GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("GADGET_USE", new string[] { name });
                        GlobalEvents.Execute("GADGET_USE_" + name.ToUpper());
                        if (hpValue > 0)
                        {
                            AudioHelper.PostEvent("Play_HeroHeal");
                            (owner as CharacterEntity).GetComponent<HealthComponent>().Increase(hpValue);

                        }
                        else
                        {
                            (owner as CharacterEntity).GetComponent<HealthComponent>().Decrease(-hpValue, null);
                        }


                        // Unlike Apply, the popup spends one item from the clicked slot itself and
                        // shows no floating number.
                        slot.RemoveItem(1);
                        if (name == "berry")
                        {
                            // An item named "berry" also raises EAT_BERRY after use.
                            GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("EAT_BERRY", new string[] { name });
                        }

                    }));
                }
            }
            // Equip entries are left out when the slot belongs to a chest.
            if (!isChest)
            {
                for (int i = 0; i < 4; i++)
                {
                    // The loop index is copied so each closure keeps its own slot number from 0 to
                    // 3; the loop variable itself would be shared by all closures.
                    int num = i;
                    actionList.Add(new UIDelegatePopupAction(T._("_MENU_EQUIP_GADGET_" + i.ToString()), () => {
                        GameController.Service<UIWindowServices>().GetWindow<UI.UISystem.Gadgets.UIGadgetWindow>().GetControl<UIGadgetController>().Equip(slot.GetItem(), num);
                    }));
                }
            }

        }
    }
}
