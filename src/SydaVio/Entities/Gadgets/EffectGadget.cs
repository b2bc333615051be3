/*
 * Applies the damage effects listed in an item's config to the owning character, either from the
 * inventory popup or from a gadget slot. Use is allowed only when the owner, cast to
 * CharacterEntity, has characterClass above 1. Otherwise a low-priority notification card is shown
 * instead. Outside chests, the popup also offers four equip entries.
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
using SydaVio.DamageSystem.Components;

namespace SydaVio.Entities.Gadgets
{
	public class EffectGadget : IGadgetInterface, IInventoryAction
	{
		private GameEntity owner;
		private string name;

		public EffectGadget(GameEntity entity, string name)
		{
			this.owner = entity;
			this.name = name;
		}

		/// <summary>
		/// Each string in the item's effect array is passed to the owner's DamageEffectProcessor.
		/// One item is removed by name unless ignoreRemove is true. For class 1 or lower it returns
		/// false without touching the inventory.
		/// </summary>
		public bool Apply(int index, bool ignoreRemove = false)
		{
			var ch = owner as CharacterEntity;
			if (ch.characterClass > 1)
			{
				var effects = ConfigDatabase.instance.GetSection("items", name).GetStringArray("effect");

				foreach (var effect in effects)
				{
					ch.GetComponent<DamageEffectProcessor>().AddEffect(effect);
				}

				if (ignoreRemove == false)
				{
					GameController.Service<InventoryService>().RemoveItems(name, 1);
				}

				return true;
			}
			else
			{
				var hintItem = new Item(name, 1);

				GameController.Service<NotificationService>().ShowCard(hintItem.GetTextName(),
				                                                       "_GADGET_CAN_NOT_USED_CHARACTED",
																	   hintItem.GetItemIconForInventoryPath(),
																	   NotificationCard.ePriority.LOW);

				return false;
			}
		}

		public void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
		{
			// The use entry appears only for characters that pass the same class check Apply
			// makes.
			if ((owner as CharacterEntity).characterClass > 1)
			{
				actionList.Insert(0, new UIDelegatePopupAction("_MENU_GADGET_USE", () =>
				{
					// Calls Apply with ignoreRemove at its default of false, so using the item
					// from the menu consumes one copy.
					Apply(slot.transform.GetSiblingIndex());
				}));
			}
			
			if (!isChest)
			{
				for (var i = 0; i < 4; ++i)
				{
					var index = i;

					// Each equip entry captures its own copy of i, so the four entries target
					// gadget slots 0 to 3.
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
