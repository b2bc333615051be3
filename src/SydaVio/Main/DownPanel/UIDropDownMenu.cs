/*
 * Shows a popup menu of actions that works with mouse or gamepad. Awake collects the Text children
 * of "contents" as menu slots and hides the menu. It also subscribes to global events that close
 * the menu on a tab change or when the main window is hidden. Setup fills the first slots from the
 * given actions, sets the button hints for the input type and takes focus. Update then tracks the
 * highlighted slot in m_Selected and runs the chosen action. Closing hands focus back to the
 * control given to Setup.
 */
using System.Collections.Generic;
using SydaVio.UI.Inventory;
using SydaVio.Core;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaVio.Main.DownPanel
{
    class UIDropDownMenu : UIControl
    {
        /// <summary>
        /// Control that gets focus back when the menu closes; each Setup call replaces it.
        /// </summary>
        private UIControl returnFocusControl;

        private Color m_SelectedColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Unselected items are drawn at 30% opacity, and the selected one is fully opaque.
        /// </summary>
        private Color m_NonSelectedColor = new Color(1.0f, 1.0f, 1.0f, 0.3f);

        private Text[] m_MenuItems;
        /// <summary>
        /// Actions matched to the visible slots by index; null after Reset.
        /// </summary>
        private UIPopupAction[] m_AssociatedActions;
        /// <summary>
        /// Index of the highlighted item, or -1 for none.
        /// </summary>
        private int m_Selected;

        public override void Awake()
        {
            base.Awake();

            // initialize references to all menu items
            var menuContents = transform.Find("contents");
            m_MenuItems = new Text[menuContents.childCount];
            for (int i = 0; i < m_MenuItems.Length; i++)
            {
                m_MenuItems[i] = menuContents.GetChild(i).GetComponent<Text>();
            }

            // Items start hidden and unselected before any Setup call.
            Reset();

            SetActive(false);
            GlobalEvents.AttachToEvent("EVENT_TAB_CHANGED", (s, o) =>
            {
                if (gameObject.activeSelf)
                {
                    SetActive(false);
                }
            });

            GlobalEvents.AttachToEvent("EVENT_WINDOW_ACTIVE_CHANGED", (eventName, objects) =>
            {
                // The first event argument is read as the window's new visibility and must be a
                // bool.
                bool visible = (bool)objects[0];
                if (!visible && gameObject.activeSelf)
                {
                    SetActive(false);
                }
            });
        }

        /// <summary>
        /// Hides every slot, so only the ones Setup activates are shown; also clears the actions
        /// and the selection.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < m_MenuItems.Length; i++)
            {
                m_MenuItems[i].color = m_NonSelectedColor;
                m_MenuItems[i].gameObject.SetActive(false);
            }

            m_AssociatedActions = null;
            m_Selected = -1;
        }

        /// <summary>
        /// actions must not have more entries than there are slots, because each one is written to
        /// m_MenuItems at the same index.
        /// </summary>
        public void Setup(string header, UIPopupAction[] actions, UIControl returnFocusControl)
        {
            this.returnFocusControl = returnFocusControl;
            Reset();

            SetActive(true);

            UIContextButtonPanel utilityBtnPanel = GetControl<UIContextButtonPanel>("menu-window/content-buttons");

			// On gamepad the button panel shows OK and Close hints; otherwise the panel is
			// emptied.
			if (GameController.instance.inputService.IsGamepad())
			{
				utilityBtnPanel.SetupButtons(
					new string[2] { "3",      "2" },
					new string[2] { TranslationsDataBase.GetString("_MENU_OK", true), TranslationsDataBase.GetString("_MENU_CLOSE", true) }, null);
			}
			else
			{
				utilityBtnPanel.SetupButtons(new string[0], new string[0], null);
			}

            m_AssociatedActions = actions;
            for (int i = 0; i < actions.Length; i++)
            {
                // Each action's text is a translation key and is looked up here.
                m_MenuItems[i].text = TranslationsDataBase.GetString(actions[i].text, true);
                m_MenuItems[i].gameObject.SetActive(true);
            }

            transform.Find("header").GetComponentInChildren<Text>().text = header;

            mainWindow.SetFocus(this);

            AudioHelper.PostEvent("Play_FallingOutWindow");
        }

        /// <summary>
        /// If the main window is active, refreshes the inventory's context buttons, and those of
        /// the chest and exchange controls when they are active, then gives focus back. Otherwise
        /// it does nothing.
        /// </summary>
        public void ReturnMouseFocus()
        {
            if (mainWindow.isActiveAndEnabled)
            {
                GetControl<UIInventoryControl>().UpdateContextButtons();
                if (GetControl<UIChestControl>().isActiveAndEnabled)
                {
                    GetControl<UIChestControl>().UpdateContextButtons();
                }
                if (GetControl<UIExchangeControl>().isActiveAndEnabled)
                {
                    GetControl<UIExchangeControl>().UpdateContextButtons();
                }
                mainWindow.SetFocus(returnFocusControl);
            }
        }

        // Update is called once per frame

        public void Update()
        {
			if (!GameController.instance.inputService.IsGamepad())
            {
                // In mouse mode, hovering over an item highlights it. A click on that item then
                // matches m_Selected and runs its action, and a click outside the control closes
                // the menu.
                int id = GetItemUnderMouseCursor();
                if (id != m_Selected && id > -1)
                {
                    MakeSelected(id);
                }
                if (Input.GetMouseButtonDown(0))
                {
                    if (IsCursorOutOfControl())
                    {
                        SetActive(false);
                        ReturnMouseFocus();
                    }

                    if (id == m_Selected && id > -1)
                    {
                        AudioHelper.PostEvent("Play_MenuPressButton");
                        DoAction();
                        SetActive(false);
                        ReturnMouseFocus();
                    }
                }
            }
            else
            {
                // Gamepad mode reacts only while the menu holds focus: the D-pad moves the
                // highlight, the bottom button runs the action and the right button closes the
                // menu.
                if (isFocus)
                {
                    if (GameController.instance.inputService.DPadDawnWasPressed("herowindow"))
                    {
                        MoveSelected(1);
                        AudioHelper.PostEvent("Play_MenuPressButton");
                    }
                    if (GameController.instance.inputService.DPadUpWasPressed("herowindow"))
                    {
                        MoveSelected(-1);
                        AudioHelper.PostEvent("Play_MenuPressButton");
                    }

                    if (GameController.instance.inputService.BottomButtonWasPressed("herowindow"))
                    {
                        AudioHelper.PostEvent("Play_MenuPressButton");
                        DoAction();
                    }

                    if (GameController.instance.inputService.RightButtonWasPressed("herowindow"))
                    {
                        AudioHelper.PostEvent("Play_MenuPressButton");
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Wraps around the action list: with 3 actions, -1 from 0 gives 2 and +1 from 2 gives 0;
        /// from -1 (nothing selected), +1 selects 0.
        /// </summary>
        private void MoveSelected(int delta)
        {
            m_Selected += delta;
            if (m_Selected < 0) m_Selected = m_AssociatedActions.Length - 1;
            if (m_Selected >= m_AssociatedActions.Length) m_Selected = 0;
            MakeSelected(m_Selected);
        }

        /// <summary>
        /// With nothing selected the menu still closes, just without running an action.
        /// </summary>
        private void DoAction()
        {
            if (m_Selected > -1)
            {
                m_AssociatedActions[m_Selected].Execute();
            }
            Close();
        }

        /// <summary>
        /// The main window's focus is returned first, then the menu is hidden, and then focus is
        /// set to the control from Setup.
        /// </summary>
        private void Close()
        {
            mainWindow.ReturnFocus();
            SetActive(false);
            mainWindow.SetFocus(returnFocusControl);
        }

        private void MakeSelected(int id)
        {
            for (int i = 0; i < m_MenuItems.Length; i++)
            {
                m_MenuItems[i].color = (i == id ? m_SelectedColor : m_NonSelectedColor);
            }

            m_Selected = id;
        }

        /// <summary>
        /// Raycasts all UI under the mouse and returns the slot index of the first hit that is a
        /// menu item, or -1.
        /// </summary>
        private int GetItemUnderMouseCursor()
        {
            var pointerEventData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };

            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerEventData, raycastResults);

            for (int i = 0; i < raycastResults.Count; i++)
            {
                for (int menu = 0; menu < m_MenuItems.Length; menu++)
                {
                    if (raycastResults[i].gameObject == m_MenuItems[menu].gameObject)
                    {
                        return menu;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Gaining focus with a gamepad highlights the first item, so the D-pad has a starting
        /// point; any gain of focus resets the content-buttons panel.
        /// </summary>
        public override void SetFocus(bool flag)
        {
            base.SetFocus(flag);

			if (flag && GameController.instance.inputService.IsGamepad())
            {
                MakeSelected(0);
            }

            if (flag)
            {
                GetControl<UIContextButtonPanel>("content-buttons").Reset();
            }
        }
    }
}
