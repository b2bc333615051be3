/*
 * Shows an exchange window for a grid keyed by the "guid" value and restocks it with hidden map
 * items at most once per dayrot days. The day of the last restock is kept in global storage under
 * guid + "_vartrade". A restock clears the grid, refills it, sums item prices into intData and
 * records the day. The window then shows the grid with the given icon and rates.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Trade {
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.Profile;
	using SydaVio.Services;
	using SydaVio.UI.UISystem.HeroWindow;
	using UnityEngine;
	using SydaVio.Extensions.Components.Inventory;

	class ShowHiddenMapTrade : QuestPackNode {
		public override void Do()
		{
			var guid = this.GetValueMeta("guid") as string;
			var icon = this.GetValueMeta("icon") as string;
			int dayRot = int.Parse(this.GetValueMeta("dayrot") as string);
			// The rates use the invariant culture, so "0.5" reads as one half under any system
			// locale.
			float sellRate = float.Parse(this.GetValueMeta("sellRate") as string, System.Globalization.CultureInfo.InvariantCulture);
			float buyRate = float.Parse(this.GetValueMeta("buyRate") as string, System.Globalization.CultureInfo.InvariantCulture);

			var grid = GameController.Service<GridServiceManager>().GetGrid(guid, "data/config/trade/empty.xml", 0);

			object var = GameController.Service<GlobalStorageService>().GetKey(guid + "_vartrade");
			int day = 0;
			if (var == null) {
				// With no stored day, the value -1000 makes the restock test pass on a first visit
				// for any current day above dayRot - 1000.
				day = -1000;
			} else {
				day = (int)var;
			}

			// Example: a restock on day 10 with dayrot 3 restocks again from day 14, since 14 >
			// 13.
			if (GameController.Service<DayTimeService>().currentDay > day + dayRot) {
				grid.Clear();

				var indexes = Main.Profile.WorldDefinitionManager.GetHiddenWorldIndexes();
				for (int i = 0; i < indexes.Length; i++) {
					// The map for hidden world index n is offered only when world n is locked,
					// world n - 1 is unlocked and the player holds no "hidden_map_n" item.
					if (!UserProfileManager.GetInstance().GetCurrentProfile().IsWorldUnlocked(indexes[i])
						&& UserProfileManager.GetInstance().GetCurrentProfile().IsWorldUnlocked(indexes[i] - 1)) {
						if (GameController.Service<global::SydaVio.Extensions.Components.Inventory.InventoryService>().GetItemCount("hidden_map_" + indexes[i]) == 0) {
							grid.AddItem(new Item("hidden_map_" + indexes[i], 1));
						}
					}
				}

				GameController.Service<GlobalStorageService>().SetKey(guid + "_vartrade", GameController.Service<DayTimeService>().currentDay);

				var fullPrice = 0;
				for (int i = 0; i < grid.Count; i++) {
					Item item = grid.GetItem(i);
					if (item != null && item.Count > 0 && item.Name != null) {
						fullPrice += item.GetFullPrice();
					}
				}

				// Example: items totalling 1200 give an intData of 6200.
				grid.intData = fullPrice + 5000;
			}

			GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetActive(true);
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIExchangeControl>().Setup(grid, GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/chests/chest.png"), "_MENU_EXCHANGE", icon);
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIExchangeControl>().sellRate = sellRate;
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIExchangeControl>().buyRate = buyRate;

			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().CloseByDistance();
		}
	}
}
