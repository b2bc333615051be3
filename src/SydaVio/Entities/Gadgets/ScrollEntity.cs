/*
 * Lets a scroll item unlock a crafting recipe. The popup gets a Learn entry whose label is the raw
 * item name. Clicking it removes one scroll from the slot, shows a card with the translated item
 * name and the item's drop icon, and then unlocks the recipe for the configured building in
 * CraftService.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using SydaVio.Entities.Player;
using SydaVio.Main.Interfaces;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Services.Craft;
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
	public class ScrollEntity : IInventoryAction
	{
		private GameEntity owner;
		private string name;

		public ScrollEntity(GameEntity entity, string name)
		{
			this.owner = entity;
			this.name = name;
		}

		public void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
		{
			// The recipe and building ids are read when the menu is built and captured by the
			// click handler.
			var recept = ConfigDatabase.instance.GetSection("items", name).GetString("recept", "");
			var building = ConfigDatabase.instance.GetSection("items", name).GetString("building", "");

			actionList.Insert(0, new UIDelegatePopupAction("Learn " + name, () =>
			{
				GameController.Service<InventoryService>().RemoveFromSlot(slot.container, slot.transform.GetSiblingIndex(), 1);
				var header = TranslationsDataBase.GetString("_NARRATIVE_SCROLL_ADDED", true);
				// The body text translates the item config's name entry, not the item id.
				var body = TranslationsDataBase.GetString(ConfigDatabase.instance.GetSection("items", name).GetString("name", ""), true);

				// The icon path is built from the item id, so the icon file must be named after
				// it.
				GameController.Service<NotificationService>().ShowCard(header, body, "data/textures/icons/drop/" + name + ".png");
				// The unlock comes after the item is removed and the card is shown.
				GameController.Service<CraftService>().UnlockRecipe(building, recept);
			}));
		}
	}
}
