/*
 * Adds a Build entry to an item's popup menu. Clicking it reads the building, draft and
 * restrictions entries from the item's config section and spawns the draft entity at the player.
 * It then hands a BuildingBrush to BuildingService for placement and removes one item from the
 * clicked slot.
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
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine.SceneManagement;

using Item = SydaVio.Extensions.Components.Inventory.Item;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;

namespace SydaVio.Entities.Gadgets
{
	public class BuildingItem : IInventoryAction
	{
		private GameEntity owner;
		private string name;

		public BuildingItem(GameEntity entity, string name)
		{
			this.owner = entity;
			this.name = name;
		}

		public void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
		{
			// The section is looked up when the menu is built, but its strings are read only when
			// the entry is clicked.
			var section = ConfigDatabase.instance.GetSection("items", name);

			actionList.Insert(0, new UIDelegatePopupAction("Build", () =>
			{
				GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().SetActive(false);

				var building = section.GetString("building", "");
				var draft = section.GetString("draft", "");
				var restrictions = section.GetString("restrictions", "");

				// The draft entity is created at the player's current position and wrapped by the
				// brush, together with the item name, for BuildingService to place.
				var entity = EntityFactory.Create(draft, GameController.instance.playerEntity.transform.position, false);
				var brush = new BuildingBrush(entity.gameObject, building, restrictions, this.name);

				GameController.Service<BuildingService>().StartBrush(brush);
				// The item is taken from the slot as soon as the brush starts, before any
				// placement happens.
				GameController.Service<InventoryService>().RemoveFromSlot(slot.container, slot.transform.GetSiblingIndex(), 1);
			}));
		}
	}
}
