/*
 * Opens the hero window and sets up its forge control with a fixed sprite and the "_MENU_FORGE"
 * string. It then calls CloseByDistance on the window.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Trade 
{
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.Services;
	using SydaVio.UI.UISystem.HeroWindow;
	using SydaVio.Extensions.Components.Inventory;

	class ShowForgeMenu : QuestPackNode 
	{
		public override void Do()
		{
			var window = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>();
			window.SetActive(true);
			window.GetControl<UIForgeControl>().Setup(GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/chests/bonfire.png"), "_MENU_FORGE");

			window.CloseByDistance();
		}
	}
}
