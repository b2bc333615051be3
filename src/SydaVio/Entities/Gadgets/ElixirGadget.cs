/*
 * Offers a drink action in an inventory item's popup menu, hidden when the item's config names a
 * place and radius and the player is farther away. Drinking applies the item's configured effect
 * to the hero slot, reports a quest event, uses up one item and may close the hero window.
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
using SydaVio.Components.Character;
using SydaVio.DamageSystem.Components;

namespace SydaVio.Entities.Gadgets
{
	public class ElixirGadget : IInventoryAction
	{
		private GameEntity owner;
		private string name;

		public ElixirGadget(GameEntity entity, string name)
		{
			this.owner = entity;
			this.name = name;
		}

		public void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
		{
			var placeName = ConfigDatabase.instance.GetSection("items", name).GetString("place", "");
			var placeRadius = ConfigDatabase.instance.GetSection("items", name).GetInt("placeRadius", 0);

			var available = true;

			// The distance check runs only when both a place name and a positive radius are
			// configured.
			if (string.IsNullOrEmpty(placeName) == false && placeRadius > 0)
			{
				var pos = GameController.Service<WorldPlaceManager>().GetWorldPlace(placeName);
				var heroPos = GameController.instance.playerEntity.GetPosition();

				// With the place at (0,0) and the hero at (3,4), the distance is 5, so a radius of
				// 4 hides the action.
				if (Vector2.Distance(pos, heroPos) > placeRadius)
				{
					available = false;
				}
			}

			if (available)
			{
				// Inserted at index 0 so drinking is listed first; the effect and close settings
				// are read when clicked.
				actionList.Insert(0, new UIDelegatePopupAction("_DRINK_ELIXIR", () =>
				{
					var effectName = ConfigDatabase.instance.GetSection("items", name).GetString("effect", "");

					var hero = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot();

					hero.GetComponent<DamageEffectProcessor>().AddEffect(effectName);

					GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("DRINK_ELIXIR", name);

					slot.RemoveItem(1);

					var closeInventory = ConfigDatabase.instance.GetSection("items", name).GetBool("closeInventory", false);

					if (closeInventory)
					{
						GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().SetActive(false);
					}

				}));
			}
		}
	}
}
