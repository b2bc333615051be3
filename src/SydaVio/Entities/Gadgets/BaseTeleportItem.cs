/*
 * Lets an item teleport the player to the base, either from the inventory popup or from a gadget
 * slot. Apply refuses when the player is already on the base or the world has no base. Otherwise
 * it hides the hero window, fades, and moves the player to the base point at terrain height, then
 * consumes one item. The static lastUsed time blocks another use within half a second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using SydaVio.Entities.Player;
using SydaVio.Main.Interfaces;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem;
using SydaVio.UI.UISystem.Gadgets;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine.SceneManagement;

using Item = SydaVio.Extensions.Components.Inventory.Item;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;

namespace SydaVio.Entities.Gadgets
{
	public class BaseTeleportItem : IInventoryAction, IGadgetInterface
	{
		private GameEntity owner;
		private string name;
		/// <summary>
		/// Static, so the half-second cooldown is shared by every teleport item rather than kept
		/// per item.
		/// </summary>
		private static float lastUsed = 0;

		public BaseTeleportItem(GameEntity entity, string name)
		{
			this.owner = entity;
			this.name = name;
		}

		public bool Apply(int slot, bool remove = false)
		{
			var worldFacade = GameController.instance.worldFacade;
			var playerEntity = GameController.instance.playerEntity;

			// On the base, or with base generation turned off, only a low-priority card is shown:
			// no item is consumed and lastUsed stays unchanged.
			if (GameController.Service<PlayerBaseService>().IsPlayerOnBase() == true || worldFacade.worldConfig.generateBase == false)
			{
				var hintItem = new Item(name, 1);

				GameController.Service<NotificationService>().ShowCard(hintItem.GetTextName(),
					"_GADGET_CAN_NOT_USED_CHARACTED",
					hintItem.GetItemIconForInventoryPath(),
					NotificationCard.ePriority.LOW);

				return false;
			}

            // The check uses the absolute difference. With lastUsed 10.0, a call at game time 10.3
            // gives 0.3 and returns false, while a call at 10.6 passes.
            if (Mathf.Abs(lastUsed - GameController.instance.gameTime) > 0.5f)
            {
                GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().SetActive(false);

    			GameController.Service<Fader>().BlinkFade(() => 
    				{
    					// The base position is two-dimensional: its x and y become world x and z,
    					// and the height comes from the terrain at that point.
    					var base_position = worldFacade.GetBasePosition();
    					var height = worldFacade.GetHeight(base_position.x, base_position.y);

                        playerEntity.Teleport(new Vector3(base_position.x, height, base_position.y));
    				});

                // The item is removed by name straight away, while the teleport runs later inside
                // the fade callback.
                GameController.Service<InventoryService>().RemoveItems(name, 1);
                lastUsed = GameController.instance.gameTime;
                return true;
            }

            return false;
		}

		public void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
		{
			if (GameController.instance.worldFacade.worldConfig.generateBase)
			{
				// Added only when the world generates a base. This entry goes straight to the fade
				// without Apply's on-base check or cooldown.
				actionList.Insert(0, new UIDelegatePopupAction("_MENU_GADGET_USE", () =>
				{
					GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().SetActive(false);

					GameController.Service<Fader>().BlinkFade(() => 
						{
							var base_position = GameController.instance.worldFacade.GetBasePosition();
							var height = GameController.instance.worldFacade.GetHeight(base_position.x, base_position.y);

							GameController.instance.playerEntity.Teleport(new Vector3(base_position.x, height, base_position.y));
							// Here the item is removed inside the fade callback, taken from the
							// clicked slot's container at the slot's sibling index.
							GameController.Service<InventoryService>().RemoveFromSlot(slot.container, slot.transform.GetSiblingIndex(), 1);
						});
				}));
			}

			if (!isChest)
			{
				for (var i = 0; i < 4; ++i)
				{
					// The loop variable is copied so that each closure equips into its own gadget
					// slot, 0 to 3, instead of the last loop value.
					var index = i;

					actionList.Add(new UIDelegatePopupAction(T._("_MENU_EQUIP_GADGET_" + i), () =>
					{
						GameController.Service<UIWindowServices>()
							.GetWindow<UIGadgetWindow>()
							.GetControl<UIGadgetController>().Equip(slot.GetItem(), index);
					}));
				}
			}
		}
	}
}
