/*
 * Lets an item place a mine from a gadget slot. In the inventory popup it offers only the four
 * equip entries, and no direct use. Apply consumes one item by name, then spawns the entity named
 * by the item's setup config entry at the hero's position.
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
	public class MineGadget : IInventoryAction, IGadgetInterface
	{
		private GameEntity owner;
		private string name;

		public MineGadget(GameEntity entity, string name)
		{
			this.owner = entity;
			this.name = name;
		}

		/// <summary>
		/// Spawns the configured setup entity at the hero's current position and always returns
		/// true.
		/// </summary>
		private bool SetupMine(CharacterEntity hero)
		{
			var setup = ConfigDatabase.instance.GetSection("items", name).GetString("setup", "");
			EntityFactory.CreateInWorld(setup, hero.transform.position);

			return true;
		}

		public void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
		{
			if (!isChest)
			{
				for (var i = 0; i < 4; ++i)
				{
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

		public bool Apply(int index, bool ignoreRemove = false)
		{
			// The item is removed before the mine is placed. Since SetupMine always returns true,
			// Apply returns true.
			GameController.Service<InventoryService>().RemoveItems(name, 1);
			return SetupMine(owner as CharacterEntity);
		}
	}
}
