/*
 * Vertical list of switchers in the hero window, driven by the gamepad while focused. Awake adds a
 * UISwitcher to each child and subscribes to mech selection changes. D-pad up and down cycle the
 * focused switcher; left and right hand focus to the equipment or inventory control of the
 * inventory window; the right button closes that window. The panel is shown only when the selected
 * mech slot's character class is 2 or higher.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow
{
	internal class UISpellSwitcher: UIControl
	{
		private CharacterEntity currentEntity;
		private UISwitcher[] switchers;
		private Int32 m_SelectedItem = -1;

		public override void Awake()
		{
			base.Awake();
			this.switchers = new UISwitcher[base.transform.childCount];
			for (int i = 0; i < this.switchers.Length; i++)
			{
                // One switcher is added per child, in child order, and that order is the selection
                // order.
                this.switchers[i] = base.transform.GetChild(i).gameObject.AddComponent<UISwitcher>();
			}
			GlobalEvents.AttachToEvent("EVENT_MECH_SELECTOR_CHANGED", new Action<string, object[]>(this.OnMechSelectorChanged));
			GlobalEvents.AttachToEvent("EVENT_SWITCHER_ACTION", new Action<string, object[]>(this.OnSwitcherAction));
		}

		private void OnSwitcherAction(string event_name, object[] param)
		{
			var switcher = (UISwitcher)param[0];
			var offset = (Int32)param[1];
		}

		public void Update()
		{
			if (!this.isFocus) return;

			if (GameController.instance.inputService.DPadDawnWasPressed("herowindow"))
			{
				MoveSelected(1);
			}
			if (GameController.instance.inputService.DPadUpWasPressed("herowindow"))
			{
				MoveSelected(-1);
			}
			if (GameController.instance.inputService.DPadLeftWasPressed("herowindow"))
			{
				GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetFocus(this.GetControl<UIEquipmentControl>("inventory-window", "inventory-contents/left/mech-panel/mech-info/left/mech"));
				this.GetControl<UIEquipmentControl>("inventory-window", "inventory-contents/left/mech-panel/mech-info/left/mech").OnSwitchFocus();
				GameController.instance.inputService.DropEvent();
			}
			if (GameController.instance.inputService.DPadRightWasPressed("herowindow"))
			{
				GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetFocus(this.GetControl<UIInventoryControl>("inventory-window", "inventory-contents/right/mech-info/inventory-grid/inventory"));
				this.GetControl<UIInventoryControl>("inventory-window", "inventory-contents/right/mech-info/inventory-grid/inventory").OnSwitchFocus(-1);
				GameController.instance.inputService.DropEvent();
			}
			if (GameController.instance.inputService.RightButtonWasPressed("herowindow"))
			{
				GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetActive(false);
			}
		}

		private void MoveSelected(Int32 delta)
		{
			// The first move selects the last switcher whatever the delta. Later moves wrap: with
			// 3 switchers, index 2 plus 1 becomes 0 and index 0 minus 1 becomes 2.
			if (m_SelectedItem < 0)
			{
				m_SelectedItem = switchers.Length - 1;
			}
			else
			{
				m_SelectedItem += delta;
				if (m_SelectedItem < 0) m_SelectedItem = switchers.Length - 1;
				if (m_SelectedItem >= switchers.Length) m_SelectedItem = 0;
			}

			// Afterwards exactly one switcher has focus, or none when the list is empty.
			for (var i = 0; i < switchers.Length; i++)
				switchers[i].SetFocus(i == m_SelectedItem);
		}

		private void OnMechSelectorChanged(string event_name, object[] param)
		{
			// param[0] must be a boxed int slot index into the player's PlayerManager.
			int idx = (int)param[0];

			var playerEntity = GameController.instance.playerEntity;
			currentEntity = playerEntity.GetComponent<PlayerManager>().GetSlot(idx);

			if (currentEntity.characterClass < 2)
			{
				SetActive(false);
			}
			else
			{
				SetActive(true);
			}
		}

		public override void SetFocus(bool flag)
		{
			base.SetFocus(flag);
			if (!flag)
			{
				for (var i = 0; i < switchers.Length; i++)
					switchers[i].SetFocus(false);
			}
			else
			{
				// MoveSelected(0) re-applies the current selection, or picks the last switcher on
				// first focus. The context button panel is then given empty button and label
				// lists.
				MoveSelected(0);
				UpdateContextButtons();
			}
		}

		public void SetupContextButtons(string[] buttons, string[] labels)
		{
			this.GetControl<UIContextButtonPanel>("inventory-window", "content-buttons").SetupButtons(buttons, labels);
		}

		private void UpdateContextButtons()
		{
			SetupContextButtons(new string[0], new string[0]);
		}
	}
}
