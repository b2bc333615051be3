/*
 * Drives the pause menu's four buttons: their highlight, navigation, and the action each button id
 * triggers. Selection is a wrapping index into buttons, moved by stick, D-pad or mouse hover and
 * shown through SetSelected on every button. Pressing dispatches on the selected button's id to
 * resume, open the load or options window, or ask for confirmation before saving and returning to
 * the main menu scene. Closing goes through the owning window's SetActive(false), and all input
 * reads use the pause window's input layer.
 */
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Camera.CameraAnimations;
using SydaVio.Extensions;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.LoadWindow;
using SydaVio.UI.UISystem.MainMenuWindow;
using SydaVio.UI.UISystem.OptionsMenu;
using SydaVio.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.IngameMenu;

namespace SydaVio.UI.UISystem.PauseMenu
{
    class UIPauseController : UIControl
    {
        private int m_Selected = 0;

        UIPauseButton[] buttons;

        private Text header;

        public override void Awake()
        {
            base.Awake();

            header = transform.FindChild("Header/Text").GetComponent<Text>();
            header.text = T._("_PAUSE_MENU_HEADER");

            // The confirmation dialog is attached to a scene object found by name and starts
            // hidden. It is used only to confirm quitting.
            dialogueWindow = GameObject.Find("ui-message").AddComponent<UIDialogueWindow>();

            dialogueWindow.SetActive(false);

            // The order here sets the selection index: Button0 is index 0 and is highlighted by
            // MoveSelected(0) below.
            var refs = new[]
            {
                this.transform.FindChild("Buttons/Button0"),
                this.transform.FindChild("Buttons/Button1"),
                this.transform.FindChild("Buttons/Button2"),
                this.transform.FindChild("Buttons/Button3")
            };

            this.buttons = new UIPauseButton[refs.Length];
            for (int i = 0; i < refs.Length; i++)
            {
                this.buttons[i] = refs[i].gameObject.AddComponent<UIPauseButton>();
            }

            this.MoveSelected(0);
        }

        private bool isGamepadMoved = false;

        /// <summary>
        /// Wraps at both ends: with four buttons, 3 + 1 becomes 0 and 0 - 1 becomes 3. Every button
        /// is then restyled, so exactly one is highlighted.
        /// </summary>
        public void MoveSelected(int delta)
        {
            m_Selected += delta;
            if (m_Selected >= buttons.Length)
            {
                m_Selected = 0;
            }

            if (m_Selected < 0)
            {
                m_Selected = buttons.Length - 1;
            }

            UpdateSelection();
        }

        public void UpdateSelection()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].SetSelected(m_Selected == i);
            }
        }

        public void Update()
        {
            if (GameController.instance.inputService.IsGamepad())
            {
                var stickCoord = GameController.instance.inputService.LeftStickValues(UIPauseMenuWindow.inputlayer);

                // Down (negative z) moves to the next button and up moves to the previous one.
                // isGamepadMoved limits a held stick to one step until it returns inside ±0.2. The
                // D-pad checks below are not latched and step once per press.
                if (!isGamepadMoved && stickCoord.z < -0.2f)
                {
                    isGamepadMoved = true;
                    MoveSelected(1);
                }

                if (!isGamepadMoved && stickCoord.z > 0.2f)
                {
                    isGamepadMoved = true;
                    MoveSelected(-1);
                }

                if (Mathf.Abs(stickCoord.z) < 0.2f)
                {
                    isGamepadMoved = false;
                }

                if (GameController.instance.inputService.DPadDawnWasPressed(UIPauseMenuWindow.inputlayer))
                {
                    MoveSelected(1);
                }

                if (GameController.instance.inputService.DPadUpWasPressed(UIPauseMenuWindow.inputlayer))
                {
                    MoveSelected(-1);
                }

                // Returning after a press skips the remaining checks for this frame, including
                // Escape.
                if (GameController.instance.inputService.BottomButtonWasPressed(UIPauseMenuWindow.inputlayer))
                {
                    this.PressSelected();
                    return;
                }

                if (GameController.instance.inputService.RightButtonWasPressed(UIPauseMenuWindow.inputlayer))
                {
                    this.Close();
                }

                if (GameController.instance.inputService.OptionWasPressed(UIPauseMenuWindow.inputlayer))
                {
                    this.Close();
                }
            }
            else
            {
                // Hover drives selection: only a hit on a different button changes m_Selected, and
                // hovering nothing keeps the last highlight.
                var selected = GetItemUnderMouseCursor();
                if (selected != m_Selected && selected > -1)
                {
                    m_Selected = selected;
                    this.MoveSelected(0);
                }

                // A click counts only when the cursor is over a button, so clicks on empty space
                // do nothing.
                if (Input.GetMouseButtonDown(0) && selected > -1)
                {
                    this.PressSelected();
                    return;
                }
            }

            if (GameController.instance.inputService.GetKeyDown(KeyCode.Escape, UIPauseMenuWindow.inputlayer))
            {
                this.Close();
            }
        }

        public void Close()
        {
            this.mainWindow.SetActive(false);
        }

        /// <summary>
        /// Dispatches on the selected button's id. The ifs are separate, but they compare against
        /// distinct strings, so at most one branch runs per press.
        /// </summary>
        public void PressSelected()
        {
            // CONTINUE
            if (buttons[m_Selected].id == "_PAUSE_CONTINUE")
            {
                Close();
                AudioHelper.PostEvent("Play_MenuPressButton");
            }

            // LOAD
            if (buttons[m_Selected].id == "_PAUSE_LOAD")
            {
                GameController.Service<UIWindowServices>().GetWindow<UILoadWindow>().SetActive(true);
                // The load window is shown first and then filled with the current profile's save
                // slots.
                GameController.Service<UIWindowServices>().GetWindow<UILoadWindow>().Setup(GameController.instance.currentProfile.GetSaveSlots());
                AudioHelper.PostEvent("Play_MenuPressButton");
            }

            // OPTIONS
            if (buttons[m_Selected].id == "_PAUSE_OPTIONS")
            {
                GameController.Service<UIWindowServices>().GetWindow<UIOptionsWindow>().SetActive(true);
                AudioHelper.PostEvent("Play_MenuPressButton");
            }

            // QUIT
            if (buttons[m_Selected].id == "_PAUSE_CLOSE")
            {
                // Quitting does not happen at once: the dialog calls ApplyExit on confirm or
                // Discard on cancel.
                dialogueWindow.Show(T._("_MENU_PAUSE_SURE"), this.ApplyExit, this.Discard);
            }
        }

        UIDialogueWindow dialogueWindow;

        private void Discard()
        {
            dialogueWindow.SetActive(false);
        }

        /// <summary>
        /// The world is saved before the full unload. Then an empty level-loaded callback is set
        /// and the main menu scene is loaded.
        /// </summary>
        private void ApplyExit()
        {
            dialogueWindow.SetActive(false);

            GameController.instance.SaveWorld();
            GameController.instance.FullUnload();


            Preloader.instance.SetLevelLoadedCallback(() => { });
            Preloader.instance.LoadScene("mainmenu");

            AudioHelper.PostEvent("Play_MenuPressButton");
        }

        // CORE METHODS
        /// <returns>Selected item. Return -1 if there isn't items under cursor</returns>
        private int GetItemUnderMouseCursor()
        {
            // Returns -1 when CheckLayer returns false for the pause layer, so hover and clicks
            // are ignored in that state.
            if (!GameController.instance.inputService.CheckLayer(UIPauseMenuWindow.inputlayer))
            {
                return -1;
            }
            PointerEventData cursor = new PointerEventData(EventSystem.current);
            cursor.position = Input.mousePosition;
            List<RaycastResult> objectsHit = new List<RaycastResult>();
            EventSystem.current.RaycastAll(cursor, objectsHit);

            // Only a hit on a button's own GameObject counts, not a hit on its child objects. The
            // first such hit in raycast order decides the index.
            for (int j = 0; j < objectsHit.Count; j++)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (objectsHit[j].gameObject == buttons[i].gameObject)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }
    }
}
