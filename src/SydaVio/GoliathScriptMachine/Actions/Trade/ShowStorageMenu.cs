/*
 * Shows the grid stored under the "guid" value in the hero window's chest control with isLocked
 * set to true. The grid is filled by ShuffleSet from data/config/trade/<xmlPath>.xml only on the
 * first call.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Trade 
{
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.Services;
	using SydaVio.UI.UISystem.HeroWindow;
	using SydaVio.Extensions.Components.Inventory;

	class ShowStorageMenu : QuestPackNode 
	{
		public override void Do() {
			var guid = this.GetValueMeta("guid") as string;
			var xmlPath = this.GetValueMeta("xmlPath") as string;

			var grid = GameController.Service<GridServiceManager>().GetGrid(guid);

			// The guid + "_reload" key in global storage holds "true" after the first fill. Later
			// calls for the same guid skip ShuffleSet and show whatever the grid holds at that
			// time.
			if (GameController.Service<GlobalStorageService>().GetKey(guid + "_reload") as string != "true") {
				GameController.Service<GridServiceManager>().ShuffleSet(grid, PathUtils.GetPath("data/config/trade/" + xmlPath + ".xml"), 16);
				GameController.Service<GlobalStorageService>().SetKey(guid + "_reload", "true");
			}

			GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetActive(true);
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIChestControl>().Setup(grid, GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/chests/bonfire.png"), "_MENU_STORAGE");
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIChestControl>().isLocked = true;
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().CloseByDistance();
		}
	}
}
