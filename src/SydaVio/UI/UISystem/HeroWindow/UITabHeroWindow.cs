/*
 * Tab strip for the hero window, where each UIRefHelper child is a tab button pointing to a
 * content object. Clicks, and trigger presses on a gamepad outside inventory exchange mode, go
 * through Select. Select raises EVENT_TAB_CHANGED, sends OnDeactivateTab to the other contents,
 * restyles every button, and shows only the chosen content, which then gets OnActivateTab.
 * m_SelectedItem holds the chosen index and is -1 before any selection.
 */
using System;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow
{
	class UITabHeroWindow : UIControl
    {
		public const string EVENT_TAB_CHANGED = "EVENT_TAB_CHANGED";

		private UIRefHelper[] helpers;
		private Int32 m_SelectedItem = -1;

        public void Awake()
        {
			base.Awake();
			var cont = transform.FindTransformByName("tab-container");
			// Without includeInactive, helpers on objects inactive at this point are not collected
			// and never become tabs.
			helpers = transform.GetComponentsInChildren<UIRefHelper>();

			for (int i = 0; i < helpers.Length; i++)
			{
				var btn = helpers[i].gameObject.GetComponent<Button>();
				// go is declared inside the loop so each click handler captures its own tab's
				// reference.
				var go = helpers[i].reference;
				btn.onClick.AddListener(() =>
					{
					   Select(go);
					   AudioHelper.PostEvent("Play_MenuPressButton");
					});

				var txt = btn.GetComponentInChildren<Text>();
				// The button text holds a translation key and is replaced once by its translated
				// string.
				txt.text = TranslationsDataBase.GetString(txt.text);
			}
        }

        public Int32 GetTab()
        {
            return m_SelectedItem;
        }

        public void Update()
		{
			if (GameController.instance.inputService.IsGamepad() && !GetControl<UIInventoryControl>().IsExchangeMode())
			{
				if (GameController.instance.inputService.RightTriggerWasPressed("herowindow"))
				{
					MoveSelected(1);
					AudioHelper.PostEvent("Play_MenuPressButton");
				}

				if (GameController.instance.inputService.LeftTriggerWasPressed("herowindow"))
				{
					MoveSelected(-1);
					AudioHelper.PostEvent("Play_MenuPressButton");
				}
			}
		}

		public void SelectTab(Int32 idx)
		{
			Select(helpers[idx].reference);
		}

		public void ReselectTab()
		{
			// Requires an earlier selection; while m_SelectedItem is still -1, helpers[-1] throws.
			SelectTab(m_SelectedItem);
		}

		private void Select(GameObject gameObject)
		{
			GlobalEvents.Execute(EVENT_TAB_CHANGED);
			for (int i = 0; i < helpers.Length; i++)
			{
				if (helpers[i].reference != gameObject)
				{
					helpers[i].reference.BroadcastMessage("OnDeactivateTab", SendMessageOptions.DontRequireReceiver);
				}
			}

			for (int i = 0; i < helpers.Length; i++)
			{
				var img = helpers[i].GetComponent<Image>();
				img.color = new Color(1, 1, 1, helpers[i].reference == gameObject ? 1 : 0);
				var txt = helpers[i].GetComponentInChildren<Text>();
				txt.color = helpers[i].reference == gameObject ? Color.white : new Color(0.3764706f, 0.4862745f, 0.4392157f, 0.5f);
				var outline = helpers[i].GetComponentInChildren<Outline>() as Behaviour;
				outline.enabled = helpers[i].reference == gameObject;
				
				var ui_control = helpers[i].reference.GetComponent<UIControl>();
				if (ui_control == null)
					helpers[i].reference.SetActive(helpers[i].reference == gameObject);
				else
					ui_control.SetActive(helpers[i].reference == gameObject);

				// If gameObject matches no helper, all contents are hidden and m_SelectedItem
				// keeps its old value.
				if (helpers[i].reference == gameObject)
				{
					helpers[i].reference.BroadcastMessage("OnActivateTab", SendMessageOptions.DontRequireReceiver);
					m_SelectedItem = i;
				}
			}
		}

		public void MoveSelected(Int32 delta)
		{
			// The first move selects tab 0. Later moves wrap: with 4 tabs, index 0 minus 1 becomes
			// 3.
			if (m_SelectedItem < 0)
			{
				m_SelectedItem = 0;
			}
			else
			{
				m_SelectedItem += delta;
				if (m_SelectedItem < 0) m_SelectedItem = helpers.Length - 1;
				if (m_SelectedItem >= helpers.Length) m_SelectedItem = 0;
			}

			Select(helpers[m_SelectedItem].reference);
		}

		public void HideOthersTab(Int32 p)
		{
			// Hides the tab buttons only and leaves the contents as they are.
			for (int i = 0; i < helpers.Length; i++)
				if (i != p) helpers[i].gameObject.SetActive(false);
		}

		public void ShowAllTabs()
		{
			foreach (var helper in helpers)
				helper.gameObject.SetActive(true);
		}
	}
}
