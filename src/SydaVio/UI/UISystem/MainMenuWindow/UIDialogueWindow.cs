/*
 * A yes/no confirmation dialog. Awake finds the CanvasGroup and title Text and creates a button
 * controller on the "dialoguewindow" input layer, sending "Yes" to Apply and "No" to Discard. Show
 * sets the prompt and both actions and opens the window; Apply and Discard each run their action
 * and then close it. SetActive pushes or removes the input frame, follows flag for interactivity,
 * and reselects "No" on every opening.
 */
using System;
using System.Linq;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Libs.Input;

namespace SydaVio.UI.UISystem.MainMenuWindow
{
    public class UIDialogueWindow : UIWindow
    {
        public const string inputlayer = "dialoguewindow";

        protected CanvasGroup group;
        protected Action callback;
        protected Action discard;

        protected Text text;
        public override void Awake()
        {
            base.Awake();

            group = GetComponent<CanvasGroup>();

            UIMainMenuController ctrl = CreateControl<UIMainMenuController>("container/content-buttons");
            // The controller passes this layer to its input checks in Update, so its input is read
            // through the dialog's frame.
            ctrl.inputLayer = inputlayer;
            ctrl.Select("No");

            // Button names other than Yes and No are ignored.
            ctrl.OnButtonPressed = (s) =>
            {
                if (s == "Yes")
                    Apply();
                else if (s == "No")
                    Discard();
            };

            text = transform.FindChild("container/options-content/content/title").GetComponent<Text>();
        }

        /// <summary>
        /// Needs Awake to have run, since it writes to the Text found there; both actions are kept
        /// until a button is pressed.
        /// </summary>
        public void Show(string text, Action callback, Action discard)
        {
            this.text.text = text;
            this.callback = callback;
            this.discard = discard;
            SetActive(true);
        }

        /// <summary>
        /// The action runs before the window closes, so it still sees the dialog active.
        /// </summary>
        public void Apply()
        {
            callback();
            SetActive(false);
        }

        public void Discard()
        {
            discard();
            SetActive(false);
        }

        public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks)
        {
            GetControl<UIContextButtonPanel>().SetupButtons(buttons, labels, callbacks);
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);

            if (!InputService.instance.ContainsFrame(inputlayer) & flag)
            {
                Libs.Input.InputService.instance.PushFrame(inputlayer);
            }

            if (!flag)
            {
                Libs.Input.InputService.instance.RemoveFrame(inputlayer);
            }

            // Interactivity and raycast blocking both follow flag, so a hidden dialog takes no
            // pointer input.
            group.interactable = flag;
            group.blocksRaycasts = flag;

            if (flag)
               GetControl<UIMainMenuController>().Select("No");
        }
    }
}
