/*
 * Turns a treasure map item into a marked dig site. Reading it checks whether the world has a
 * treasure place. If so, it consumes one map, shows a card, and takes a place from
 * WorldPlaceManager. It then spawns a TreasureCross entity there and adds a matching marker to the
 * hero map. If there is no such place, only a card is shown.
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
	public class TreasureMapGadget : IInventoryAction
	{
		private GameEntity owner;
		private string name;

		public TreasureMapGadget(GameEntity entity, string name)
		{
			this.owner = entity;
			this.name = name;
		}

		public void ProcessPopupActions(UISlot slot, List<UIPopupAction> actionList, bool isChest = false)
		{
			actionList.Insert(0, new UIDelegatePopupAction("Read", () =>
			{
				// When the world has no treasure place, the map is kept and only the
				// not-this-world card appears.
				if (GameController.Service<WorldPlaceManager>().isPlaceExists("treasure"))
				{
					// The map is removed straight from the slot, not through InventoryService.
					slot.RemoveItem(1);
					GameController.Service<NotificationService>().ShowCard("_TREASUREMAP_ADD_HEADER",
					                                                       "_TREASUREMAP_ADD_DESCRIPTION", null);

					// The place is two-dimensional: its x and y become world x and z, and the
					// cross is spawned at height 0.
					var deposit = GameController.Service<WorldPlaceManager>().GetWorldPlaceForUse("treasure");
					// One fresh guid is given to both the world entity and the map marker so the
					// two refer to the same treasure.
					var guid = System.Guid.NewGuid().ToString();
					EntityFactory.CreateInWorld("TreasureCross", new Vector3(deposit.x, 0, deposit.y), null, true, guid);
					GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>().AddContentFromConfig("TreasureCross", new Vector3(deposit.x, 0, deposit.y), guid);
				}
				else
				{
					GameController.Service<NotificationService>().ShowCard("_TREASUREMAP_NOT_THIS_WORLD_HEADER",
					                                                       "_TREASUREMAP_NOT_THIS_WORLD_DESCRIPTION", null);
				}
			}));
		}
	}
}
