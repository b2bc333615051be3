/*
 * Mech info window that fades in on open and shows one of its "mc_" child panels, chosen by name.
 * It closes on Escape, or on the right button when a gamepad is in use. SetActive pushes the input
 * frame, resets the fade and installs a single close button. Close plays a sound, hides the window
 * and reports MECHINFO_CLOSE to the quest system.
 */
using System;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.QuestSystem;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Helpers;
using SydaVio.Core;
using SydaVio.Libs.Input;

namespace SydaVio.UI.UISystem.MechWindow
{
    public class UIMechWindow : UIWindow
    {
        /// <summary>
        /// Every input query in Update is made against this frame name.
        /// </summary>
        public const string inputlayer = "mechwindow";

        private CanvasGroup group;

        /// <summary>
        /// The CanvasGroup read here is used by Update and SetActive without null checks.
        /// </summary>
        public void Awake()
        {
            base.Awake();
            group = GetComponent<CanvasGroup>();
            UIContextButtonPanel panel = this.CreateControl<UIContextButtonPanel>("content-buttons");
        }

        public void Update()
        {
            bool gamepad = InputService.instance.IsGamepad();
            if (gamepad)
            {
                if (InputService.instance.RightButtonWasPressed(inputlayer))
                {
                    Close();
                }
            }
            if (InputService.instance.GetKeyDown(KeyCode.Escape, UIMechWindow.inputlayer))
            {
                Close();
            }

            // Fades in from the alpha 0 set on open at 2 per second, so it reaches full opacity in
            // about half a second, clamped at 1.
            if (group.alpha < 1)
            {
                group.alpha += Time.deltaTime * 2;
                if (group.alpha > 1)
                {
                    group.alpha = 1;
                }
            }
        }

        public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks)
        {
            this.GetControl<UIContextButtonPanel>().SetupButtons(buttons, labels, callbacks);
        }

        public void Close()
        {
            AudioHelper.PostEvent("Play_CloseWindow");
            SetActive(false);
            GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("MECHINFO_CLOSE", null);
        }

        public void Setup(string name, string title)
        {
            bool gamepad = GameController.instance.inputService.IsGamepad();

            // Each "mc_" child is active only if its name equals name exactly; children without
            // the prefix are left untouched.
            for (int i = 0; i < base.transform.childCount; i++)
            {
                if (base.transform.GetChild(i).name.StartsWith("mc_"))
                {
                    bool isActive = base.transform.GetChild(i).name == name;
                    base.transform.GetChild(i).gameObject.SetActive(isActive);
                    if (isActive)
                    {
                        Transform target = base.transform.GetChild(i);

                        Text header = base.transform.FindChild("header/mech-text").GetComponent<Text>();
                        header.text = T._(title);

                        Text[] items = target.GetComponentsInChildren<Text>();
                        foreach (Text item in items)
                        {
                            UIRefHelper refHelper = item.GetComponent<UIRefHelper>();
                            if (refHelper != null)
                            {
                                // Keys get a _GP or _KB suffix based on the current input device;
                                // for example, id "x" becomes key "x_GP" with a gamepad. Texts
                                // change only when Setup runs again.
                                item.text = T._(refHelper.id + (gamepad ? "_GP" : "_KB"));
                            }
                        }
                    }
                }
            }
        }

        private void UpdateContextButtons()
        {
            this.SetupContextButtons(
                new string[] { "2" },
                new string[] { "_MENU_CLOSE" },
                new UIContextButtonPanel.ContextButtonDelegate[] { this.Close }
            );
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);
            // Pushed once per open even if SetActive(true) repeats; removed on every close.
            if (!InputService.instance.ContainsFrame(inputlayer) & flag)
            {
                InputService.instance.PushFrame(inputlayer);
            }
            if (!flag)
            {
                InputService.instance.RemoveFrame(inputlayer);
            }
            if (flag)
            {
                AudioHelper.PostEvent("Play_OpenWindow");
                // Starting at 0 lets Update fade the window in.
                group.alpha = 0;
                this.UpdateContextButtons();
            }
            // While hidden, the group neither takes input nor blocks raycasts.
            group.interactable = flag;
            group.blocksRaycasts = flag;
        }
    }
}
