/*
 * Shows an exchange window for a grid keyed by "guid" and refills it at most once per dayrot days.
 * The refill uses ShuffleSet from data/config/trade/<xmlPath>.xml, tracked by the same guid +
 * "_vartrade" day record that the other trade actions here use. After a refill, intData is set to
 * twice the summed full price of the items that have a name and a positive count. The exchange
 * control also gets "animal" as both its sell and buy rate tags.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Trade 
{
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.Services;
	using SydaVio.UI.UISystem.HeroWindow;
	using Extensions.Components.Inventory;

	class ShowNeanderthalTradeMenu : QuestPackNode 
	{
		public override void Do()
		{
			var guid = this.GetValueMeta("guid") as string;
			var xmlPath = this.GetValueMeta("xmlPath") as string;
			var icon = this.GetValueMeta("icon") as string;
			int dayRot = int.Parse(this.GetValueMeta("dayrot") as string);
			float sellRate = float.Parse(this.GetValueMeta("sellRate") as string, System.Globalization.CultureInfo.InvariantCulture);
			float buyRate = float.Parse(this.GetValueMeta("buyRate") as string, System.Globalization.CultureInfo.InvariantCulture);

			var grid = GameController.Service<GridServiceManager>().GetGrid(guid, "data/config/trade/empty.xml", 0);

			object var = GameController.Service<GlobalStorageService>().GetKey(guid + "_vartrade");
			int day = 0;
			if (var == null) {
				// A missing record stands for day -1000, so a first visit refills the grid for any
				// current day above dayRot - 1000.
				day = -1000;
			} else {
				day = (int)var;
			}

			// Example: dayrot 2 after a refill on day 5 refills next on day 8, since 8 > 7.
			if (GameController.Service<DayTimeService>().currentDay > day + dayRot) {
				GameController.Service<GridServiceManager>().ShuffleSet(grid, PathUtils.GetPath("data/config/trade/" + xmlPath + ".xml"), 40);
				GameController.Service<GlobalStorageService>().SetKey(guid + "_vartrade", GameController.Service<DayTimeService>().currentDay);

				var fullPrice = 0;
				for (int i = 0; i < grid.Count; i++) {
					Item item = grid.GetItem(i);
					if (item != null && item.Count > 0 && item.Name != null) {
						fullPrice += item.GetFullPrice();
					}
				}

				// Example: items totalling 1200 give an intData of 2400.
				grid.intData = fullPrice * 2;
			}

			GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetActive(true);
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIExchangeControl>().Setup(grid, GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/chests/chest.png"), "_MENU_EXCHANGE", icon);
			var exchangeControl = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIExchangeControl>();
			exchangeControl.sellRate = sellRate;
			exchangeControl.buyRate = buyRate;
			exchangeControl.sellRateTags = new string[] {"animal"};
			exchangeControl.buyRateTags = new string[] {"animal"};

			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().CloseByDistance();
		}
	}
}
