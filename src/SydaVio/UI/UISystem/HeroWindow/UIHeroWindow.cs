/*
 * Builds the hero window and switches it on and off. Awake attaches each tab's controls (header,
 * journal, map, inventory, chest, forge, exchange, tasks and gamepad labels) to child paths.
 * SetActive(true) pushes the "herowindow" input frame, plays a sound, stops spells and resets the
 * sub-windows; SetActive(false) notifies tabs, removes the frame and resets the forge and quest
 * description. CloseByDistance records the player's position so that Update closes the window once
 * the player walks more than 7 units away. SetActive clears that flag on every call, so
 * CloseByDistance has to follow the opening call.
 */
using SydaVio.Core;
using SydaVio.Main.DownPanel;
using SydaVio.Main.Services;
using SydaVio.Main.UI.UISystem.HeroWindow;
using SydaVio.UI.UISystem.Base;
using UnityEngine;

namespace SydaVio.UI.UISystem.HeroWindow
{
	internal class UIHeroWindow : UIWindow
	{
		public const string inputlayer = "herowindow";
		private const float closeDistance = 7f;

		private bool closeByDistance;
		private Vector3 startPosition;

		/// <summary>
		/// Arms the auto-close: stores where the player stands now, and Update measures against
		/// this point. Call it after SetActive(true), which would otherwise clear the flag again.
		/// </summary>
		public void CloseByDistance()
		{
			startPosition = GameController.instance.playerEntity.transform.position;
			closeByDistance = true;
		}

		/// <summary>
		/// Each CreateControl binds a control type to the child at the given path. Most of the
		/// returned locals are not read again, because later code finds controls by type through
		/// GetControl or by path through GetControlByName.
		/// </summary>
		public void Awake()
		{
			base.Awake();
			// Main window
			UITabHeroWindow hero = (UITabHeroWindow)this.CreateControl(typeof(UITabHeroWindow), "header");
			// Journal
			UIReputationControl uiReputationControl = (UIReputationControl)this.CreateControl(typeof(UIReputationControl), "journal-contents/reputation");
			global::SydaVio.Main.UI.UISystem.HeroWindow.UIQuestListControl uiQuestListControl = (global::SydaVio.Main.UI.UISystem.HeroWindow.UIQuestListControl)this.CreateControl(typeof(SydaVio.Main.UI.UISystem.HeroWindow.UIQuestListControl), "journal-contents/main/left/quest-list");
			UIQuestDescriptionControl uiQuestDescriptionControl = (UIQuestDescriptionControl)this.CreateControl(typeof(UIQuestDescriptionControl), "journal-contents/main/right");
			// Starts the quest description pane empty; closing the window resets it the same way.
			uiQuestDescriptionControl.Reset();
			// Map
			UIMap uiMap = (UIMap)this.CreateControl(typeof(UIMap), "map");
			// Inventory	
			UITextControl uiQuestTextControl = (UITextControl)this.CreateControl(typeof(UITextControl), "inventory-contents/left/info-header/header-text");
			UITextControl uiDescTextControl = (UITextControl)this.CreateControl(typeof(UITextControl), "inventory-contents/left/info-panel/desc-text");
			UIMechSelectorControl uiMechSelectorControl = (UIMechSelectorControl)this.CreateControl(typeof(UIMechSelectorControl), "inventory-contents/left/mech-selector");
			UICurrentMechHealth uiHealth = (UICurrentMechHealth)this.CreateControl(typeof(UICurrentMechHealth), "inventory-contents/left/mech-panel/down-panel/hp-bar");
			// UIContextButtonPanel is created four times under different paths (here and for the
			// menu, chest, forge and exchange windows).
			UIContextButtonPanel uiContextButtonPanel1 = (UIContextButtonPanel)this.CreateControl(typeof(UIContextButtonPanel), "content-buttons");
			UIInstrumentsControl uiInstrumentsControl = (UIInstrumentsControl)this.CreateControl(typeof(UIInstrumentsControl), "inventory-contents/left/mech-panel/mech-info/instruments");
			UIEquipmentControl uiEquipmentControl = (UIEquipmentControl)this.CreateControl(typeof(UIEquipmentControl), "inventory-contents/left/mech-panel/mech-info/left/mech");
			UIInfoPanel uiInfoPanel = (UIInfoPanel)this.CreateControl(typeof(UIInfoPanel), "inventory-contents/left/info-panel");
			UIMoneyControl uiMoneyHeader = (UIMoneyControl)this.CreateControl(typeof(UIMoneyControl), "inventory-contents/right/header");
			UIInventoryControl uiInventoryControl = (UIInventoryControl)this.CreateControl(typeof(UIInventoryControl), "inventory-contents/right/mech-info/inventory-grid/inventory");
			UIContextMenuPanel uIContextMenuControl = (UIContextMenuPanel)this.CreateControl(typeof(UIContextMenuPanel), "inventory-contents/right/info-panel");
			UIDragCursor uiDragCursor = (UIDragCursor)this.CreateControl(typeof(UIDragCursor), "drag-cursor");

			UIContextButtonPanel DropDownMenuButtonPanel = (UIContextButtonPanel)this.CreateControl(typeof(UIContextButtonPanel), "menu-window/content-buttons");
			UIDropDownMenu UIDropDownMenu = (UIDropDownMenu)this.CreateControl(typeof(SydaVio.Main.DownPanel.UIDropDownMenu), "menu-window");

			// SetActive reaches the chest, forge and exchange windows by these exact paths, so
			// renaming a path here means changing it there too.
			UIChestControl uIChestController = (UIChestControl)this.CreateControl(typeof(UIChestControl), "chest-window");
			UIForgeControl uIForgeController = (UIForgeControl)this.CreateControl(typeof(UIForgeControl), "forge-window");
			UIContextButtonPanel uIChestButtonPanel = (UIContextButtonPanel)this.CreateControl(typeof(UIContextButtonPanel), "chest-window/content-buttons");
			UIContextButtonPanel uIForgeButtonPanel = (UIContextButtonPanel)this.CreateControl(typeof(UIContextButtonPanel), "forge-window/content-buttons");

			UIExchangeControl uIExchangeControl = (UIExchangeControl)this.CreateControl(typeof(UIExchangeControl), "exchange-window");
			UITraderMoneyControl uiTradeMoneyHeader = (UITraderMoneyControl)this.CreateControl(typeof(UITraderMoneyControl), "exchange-window/sub-header/money");
			UIContextButtonPanel uITraderButtonPanel = (UIContextButtonPanel)this.CreateControl(typeof(UIContextButtonPanel), "exchange-window/content-buttons");
			UIContextMenuPanel uIExchangeContextMenuControl = (UIContextMenuPanel)this.CreateControl(typeof(UIContextMenuPanel), "exchange-window/info-panel");
			UITooltip uiTooltip = (UITooltip)this.CreateControl(typeof(UITooltip), "tooltip");

			GameController.instance.inputService.DropEvent();
			UICharacterTaskQuestList uIQuestTaskList = (UICharacterTaskQuestList)this.CreateControl(typeof(UICharacterTaskQuestList), "task-contents/right/quest-list");
			UICharacterTaskMechSelectorControl uiCharacterTaskMechSelectorControl = (UICharacterTaskMechSelectorControl)this.CreateControl(typeof(UICharacterTaskMechSelectorControl), "task-contents/left/mech-selector");
			UICharacterTasksControl uICharacterTasksController = (UICharacterTasksControl)this.CreateControl(typeof(UICharacterTasksControl), "task-contents/left/parts-tree");
			// Text labels for the gamepad shoulder buttons (LB/RB on the header) and the trigger
			// buttons (LT/RT) on both mech selectors.
			CreateControl<UIGamepadHelper>("header/LB/Text");
			CreateControl<UIGamepadHelper>("header/RB/Text");
			CreateControl<UIGamepadHelper>("inventory-contents/left/mech-selector/LT/Text");
			CreateControl<UIGamepadHelper>("inventory-contents/left/mech-selector/RT/Text");
			CreateControl<UIGamepadHelper>("task-contents/left/mech-selector/LT/Text");
			CreateControl<UIGamepadHelper>("task-contents/left/mech-selector/RT/Text");
			// Opens on the first tab.
			hero.SelectTab(0);
		}

		public void Update()
		{
			// Only acts while the window is shown and the auto-close is armed. Example: from a
			// start of (0,0,0), a player at (5,0,5) is about 7.07 away and the window closes; at
			// (4,0,5), about 6.4 away, it stays open. The SetActive(false) call clears
			// closeByDistance, so this fires once.
			if (base.gameObject.activeSelf && this.closeByDistance && Vector3.Distance(GameController.instance.playerEntity.transform.position, this.startPosition) > 7f)
			{
				SetActive(false);
				AudioHelper.PostEvent("Play_CloseWindow");
			}
		}

		/// <summary>
		/// Tabs get OnDeactivateTab before base.SetActive hides the window; DontRequireReceiver
		/// lets children without that handler be skipped.
		/// </summary>
		public override void SetActive(bool flag)
		{
			if (!flag)
			{
				this.gameObject.BroadcastMessage("OnDeactivateTab", SendMessageOptions.DontRequireReceiver);
			}
			base.SetActive(flag);
			// The ContainsFrame check keeps a repeated open from pushing a second "herowindow"
			// frame.
			if (!GameController.instance.inputService.ContainsFrame(inputlayer) && flag)
			{
				GameController.instance.inputService.PushFrame(inputlayer);
			}
			if (!flag)
			{
				GameController.instance.inputService.RemoveFrame(inputlayer);
				GetControl<UIForgeControl>().OnDisable();
				GetControl<UIQuestDescriptionControl>().Reset();
			}
			else
			{
				AudioHelper.PostEvent("Play_OpenWindow");
				// Opening the window stops every running spell.
				SydaVio.Core.GameController.Service<SpellSystemService>().StopAll();
				GetControl<UITabHeroWindow>().ShowAllTabs();
				// Shows all tabs and reselects the current one, then hides the chest, forge and
				// exchange sub-windows and selects the current mech. A plain open therefore always
				// starts from the base inventory layout.
				GetControl<UITabHeroWindow>().ReselectTab();
				(GetControlByName("chest-window") as UIChestControl).SetActive(false);
				(GetControlByName("forge-window") as UIForgeControl).SetActive(false);
				(GetControlByName("exchange-window") as UIExchangeControl).SetActive(false);
				(GetControlByName("inventory-contents/left/mech-selector") as UIMechSelectorControl).SelectCurrent();
			}
			// Runs on both open and close, so any open or close disarms the distance check.
			this.closeByDistance = false;
		}
	}
}
