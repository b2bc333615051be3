/*
 * Drives a set of menu buttons by mouse or gamepad. Awake collects the first child of each object
 * named "button-container…", translates its label and highlights the selection. Update acts only
 * when the input layer check passes. With a mouse it selects the button under the cursor and
 * clicks it on a left press; with a gamepad it steps the selection by stick or d-pad and clicks on
 * the bottom button. The selected button gets alpha 1 and the rest 0.5. A click goes to
 * OnButtonPressed when it is set, otherwise to the global MAIN_MENU_BUTTON_CLICKED event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Libs.Input;
using UnityEngine.EventSystems;

namespace SydaVio.UI.UISystem.MainMenuWindow
{
    class UIMainMenuController : UIControl
    {
        /// <summary>
        /// Kept in hierarchy order; selectedIdx and the raycast lookup both index into this array.
        /// </summary>
        Transform[] buttons;
        int selectedIdx = 0;
        /// <summary>
        /// Holds back further stick steps until the stick returns inside the 0.2 dead zone.
        /// </summary>
        bool isGamepadMoved = false;
        /// <summary>
        /// Null unless the owner sets it, as the dialog window does.
        /// </summary>
        public string inputLayer = null;
        public Action<string> OnButtonPressed;

        public override void Awake()
        {
            base.Awake();

            // Passing true includes inactive objects, so hidden buttons are still collected and
            // Show can reveal them later.
            buttons = GetComponentsInChildren<Transform>(true).Where(x => x.name.StartsWith("button-container")).Select(x => x.GetChild(0)).ToArray();

            for (int i = 0; i < buttons.Length; i++)
            {
                var t = buttons[i].GetComponentInChildren<Text>();
                if(t != null)
                    t.text = T._(t.text);
            }

            MoveSelection(0);
        }

        /// <summary>
        /// Moves by dv, wrapping to 0 past the end and to the last index below 0, then keeps
        /// stepping by dv past inactive buttons. With 4 buttons at index 3, dv 1 wraps to 0; at
        /// index 0, dv -1 wraps to 3. Wrapping jumps to the end rather than taking a remainder.
        /// </summary>
        public void MoveSelection(int dv)
        {
            selectedIdx += dv;

            if (selectedIdx >= buttons.Length)
                selectedIdx = 0;

            if (selectedIdx < 0)
                selectedIdx = buttons.Length - 1;

            int idx = 0;
            // The 20-step cap ends the loop when no active button is reached, for example when dv
            // is 0 and the current button is inactive.
            while (!buttons[selectedIdx].gameObject.activeSelf && idx < 20)
            {
                selectedIdx += dv;

                if (selectedIdx >= buttons.Length)
                    selectedIdx = 0;

                if (selectedIdx < 0)
                    selectedIdx = buttons.Length - 1;
                idx++;
            }

            for (int i = 0; i < buttons.Length; i++)
            {
                if (i == selectedIdx)
                {
                    buttons[i].GetComponent<CanvasGroup>().alpha = 1;
                }
                else
                {
                    buttons[i].GetComponent<CanvasGroup>().alpha = 0.5f;
                }
            }
        }

        /// <summary>
        /// An unknown name keeps the previous index; MoveSelection(0) then refreshes the highlight
        /// and skips an inactive match.
        /// </summary>
        public void Select(string name)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].name == name)
                {
                    selectedIdx = i;
                    break;
                }
            }

            MoveSelection(0);
        }

        /// <summary>
        /// The press sound plays in both branches before dispatch.
        /// </summary>
        public void OnButtonClick(string name)
        {
            if (OnButtonPressed != null)
            {
                AudioHelper.PostEvent("Play_MenuPressButton");
                OnButtonPressed(name);
            }
            else
            {
                AudioHelper.PostEvent("Play_MenuPressButton");
                GlobalEvents.Execute("MAIN_MENU_BUTTON_CLICKED", name);
            }
        }

        public void Update()
        {
            if (InputService.instance.CheckLayer(inputLayer))
            {
                if (!InputService.instance.IsGamepad())
                {
                    // -1 means no button is under the cursor, and the last selection is then kept.
                    int idx = GetItemUnderMouseCursor();
                    if (idx > -1)
                    {
                        if (idx != selectedIdx)
                        {
                            selectedIdx = idx;
                            MoveSelection(0);
                        }
                    }

                    // A left press outside every button does nothing.
                    if (Input.GetMouseButtonDown(0))
                    {
                        if (idx > -1)
                            OnButtonClick(buttons[idx].name);
                    }
                }
                else
                {
                    ProcessGamepadNavigation();

                    if (selectedIdx > -1)
                        if (InputService.instance.BottomButtonWasPressed(inputLayer))
                            OnButtonClick(buttons[selectedIdx].name);
                }
            }
        }

        /// <summary>
        /// One stick push moves one step. The first x past ±0.2 sets isGamepadMoved, which blocks
        /// further moves until |x| drops below 0.2. Holding x at -0.5 moves once; letting it fall
        /// to 0.1 rearms it. Each d-pad press moves regardless of the latch.
        /// </summary>
        void ProcessGamepadNavigation()
        {
            Vector3 thumbValues = InputService.instance.LeftStickValues(inputLayer);

            if (!isGamepadMoved && thumbValues.x < -0.2f)
            {
                isGamepadMoved = true;
                MoveSelection(-1);
                AudioHelper.PostEvent("Play_MenuPressButton");
            }

            if (!isGamepadMoved && thumbValues.x > 0.2f)
            {
                isGamepadMoved = true;
                MoveSelection(1);
                AudioHelper.PostEvent("Play_MenuPressButton");
            }

            if (Mathf.Abs(thumbValues.x) < 0.2f)
                isGamepadMoved = false;

            if (InputService.instance.DPadRightWasPressed(inputLayer))
            {
                MoveSelection(1);
                AudioHelper.PostEvent("Play_MenuPressButton");
            }
            if (InputService.instance.DPadLeftWasPressed(inputLayer))
            {
                MoveSelection(-1);
                AudioHelper.PostEvent("Play_MenuPressButton");
            }
        }

        /// <summary>
        /// Returns the index of the first raycast hit whose object is a button itself, in raycast
        /// result order; a hit on a child of a button does not count.
        /// </summary>
        int GetItemUnderMouseCursor()
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = Input.mousePosition;

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);

            for (int i = 0; i < results.Count; i++)
            {
                for (int j = 0; j < buttons.Length; j++)
                {
                    if (results[i].gameObject == buttons[j].gameObject)
                        return j;
                }
            }

            return -1;
        }

        /// <summary>
        /// Activates each button with that name without changing the selection.
        /// </summary>
        public void Show(string button)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].name == button)
                    buttons[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// A hidden button that is selected stays selected until MoveSelection steps past it.
        /// </summary>
        public void Hide(string button)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].name == button)
                    buttons[i].gameObject.SetActive(false);
            }
        }
    }
}
