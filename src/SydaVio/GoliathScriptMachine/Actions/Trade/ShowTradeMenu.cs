/*
 * Opens the inventory window and sets up the hero window's exchange control. It uses the grid for
 * the "guid" value, obtained with data/config/trade/<xmlPath>.xml and 0, along with a fixed trader
 * icon. Unlike the other trade actions here, it keeps no day record and performs no restock of its
 * own.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Trade
{	
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.Services;
	using SydaVio.UI.UISystem.HeroWindow;
	using SydaVio.Extensions.Components.Inventory;

	class ShowTradeMenu : QuestPackNode 
	{
		public override void Do() {
			var guid = this.GetValueMeta("guid") as string;
			var xmlPath = this.GetValueMeta("xmlPath") as string;

			GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetActive(true);
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIExchangeControl>().Setup(GameController.Service<GridServiceManager>().GetGrid(guid, "data/config/trade/" + xmlPath + ".xml", 0), GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/chests/chest.png"), "_MENU_EXCHANGE", "data/textures/icons/traders/indiana.png");
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().CloseByDistance();
		}
	}
}
