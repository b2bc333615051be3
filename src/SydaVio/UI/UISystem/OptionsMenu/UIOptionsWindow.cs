/*
 * Hosts the options screen: it creates the tab, list, controller and context-button controls and
 * takes a snapshot of every option value each time the screen opens. Opening pushes the
 * "optionswindow" input layer, stores the current values, clears queued values and selects the
 * first tab. List items then either change bindings directly or queue delayed values here. Closing
 * either applies the queue and saves the user profile, or drops the queue and writes the snapshot
 * back; both paths remove the input layer. hasChanged, set by the option-changed event, decides
 * whether an apply action is offered.
 */
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Profile;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.UI.UISystem.OptionsMenu
{
    public class UIOptionsWindow : UIWindow
    {
        private string[] defaults;
        private bool hasChanged = false;

        public const string inputlayer = "optionswindow";

        public void Awake()
        {
            base.Awake();

            var tabs = (UIOptionsTab) this.CreateControl(typeof (UIOptionsTab), "container/header/tabs");
            var buttons = this.CreateControl<UIContextButtonPanel>("container/content-buttons");
            var content = CreateControl<UIOptionsList>("container/options-content/content");
            var control = (UIOptionsController)this.CreateControl(typeof(UIOptionsController), "container/options-content");
            
            this.group = this.GetComponent<CanvasGroup>();

            // Any option change marks the session as changed and replaces the close-only context
            // button with apply and discard buttons.
            GlobalEvents.AttachToEvent(UIOptionsListItem.EVENT_OPTION_CHANGED, (s, objects) =>
            {
                this.hasChanged = true;
                UpdateContextButtons();
            });

            // Update toggles the two header hints when the input mode changes, and element 0
            // stands for the state of both.
            gamepadHelpers = new[] { this.transform.FindChild("container/header/LB").gameObject, this.transform.FindChild("container/header/RB").gameObject};
        }

        /// <summary>
        /// Pending values for delayed bindings, keyed by binding so a later choice for the same
        /// option replaces an earlier one. Only ApplyClose writes them to the bindings.
        /// </summary>
        private Dictionary<OptionBinding, string> delayValues = new Dictionary<OptionBinding, string>(); 

        #region Update

        private CanvasGroup group;
        private GameObject[] gamepadHelpers;

        public void Update()
        {
            var gamepad = Libs.Input.InputService.instance.IsGamepad();
            if (gamepad && !this.gamepadHelpers[0].activeSelf)
            {
                for (int i = 0; i < this.gamepadHelpers.Length; i++)
                {
                    this.gamepadHelpers[i].SetActive(true);
                }
            }
            if (!gamepad && this.gamepadHelpers[0].activeSelf)
            {
                for (int i = 0; i < this.gamepadHelpers.Length; i++)
                {
                    this.gamepadHelpers[i].SetActive(false);
                }
            }


            // Fade-in after SetActive(true) sets alpha to 0. At 2 per second, alpha reaches 1
            // after about half a second, and the clamp stops it from overshooting.
            if (this.group.alpha < 1)
            {
                this.group.alpha += Time.deltaTime*2;
                if(this.group.alpha > 1)
                    this.group.alpha = 1;
            }

            if (Libs.Input.InputService.instance.IsGamepad())
            {
                // Apply is reachable only once something has changed. The right button and Escape
                // always discard.
                if (this.hasChanged && Libs.Input.InputService.instance.BottomButtonWasPressed(inputlayer))
                {
                    ApplyClose();
                }

                if (Libs.Input.InputService.instance.RightButtonWasPressed(inputlayer))
                {
                    DiscardClose();
                }
            }
            else
            {
                if (Libs.Input.InputService.instance.GetKeyDown(KeyCode.Escape, inputlayer))
                {
                    DiscardClose();
                }
            }
        }
        #endregion

        public void StoreDefaults()
        {
            // Takes a snapshot of every value from the binding list returned for a null tag.
            // RestoreDefaults matches values to bindings by position, so both calls depend on the
            // list coming back in the same order and length.
            OptionBinding[] bindings = OptionsManager.GetPossibleOptions(null);

            this.defaults = new string[bindings.Length];
            for (int i = 0; i < bindings.Length; i++)
            {
                this.defaults[i] = bindings[i].GetCurrentValue();
            }
        }

        public void RestoreDefaults()
        {
            var bindings = OptionsManager.GetPossibleOptions(null);
            for (int i = 0; i < bindings.Length; i++)
            {
                bindings[i].SetValue(defaults[i]);
            }
        }


        /// <summary>
        /// Adds delayed option. Need to provide an direct option binding and selected value.
        /// </summary>
        /// <param name="binding"></param>
        /// <param name="option"></param>
        public void AddDelay(OptionBinding binding, string option)
        {
            delayValues[binding] = option;
        }

        /// <summary>
        /// Queued values are written before the profile is saved, so the save includes them. The
        /// queue itself is emptied the next time the window opens.
        /// </summary>
        public void ApplyClose()
        {
            foreach (var item in delayValues)
            {
                item.Key.SetValue(item.Value);
            }

            Profile.UserProfileManager.GetInstance().Save();

            this.SetActive(false);
        }

        public void DiscardClose()
        {
            delayValues.Clear();
            // Restoring the snapshot undoes options that were set immediately. Dropping the queue
            // means delayed options were never applied.
            RestoreDefaults();
            this.SetActive(false);
        }

        #region Buttons

        public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks)
        {
            var contextButtons = this.GetControl<UIContextButtonPanel>();
            contextButtons.SetupButtons(buttons, labels, callbacks);
        }

        private void UpdateContextButtons()
        {
            if (this.hasChanged)
            {
                SetupContextButtons(new[] { "3", "2" }, new[] { "_MENU_APPLY_OPTIONS", "_MENU_DISCARD_OPTIONS" },
                                new UIContextButtonPanel.ContextButtonDelegate[] { ApplyClose, DiscardClose });
            }
            else
            {
                SetupContextButtons(new[] {"2"}, new[] {"_MENU_CLOSE_OPTIONS"},
                                new UIContextButtonPanel.ContextButtonDelegate[] {DiscardClose});
            }
        }
        #endregion

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);

            var inputservice = Libs.Input.InputService.instance;
            // The layer is pushed only when ContainsFrame reports it absent, so a repeated show
            // does not push it again.
            if (!inputservice.ContainsFrame(inputlayer) & flag)
            {
                inputservice.PushFrame(inputlayer);
            }

            if (!flag)
            {
                inputservice.RemoveFrame(inputlayer);
            }

            // Opening resets state in this order: the queue is cleared, alpha is set to 0 for the
            // fade, values are captured before any tab can change them, buttons are reset, and tab
            // 0 is selected. Selecting the tab raises the tab event that fills the list.
            if (flag)
            {
                delayValues.Clear();
                group.alpha = 0;
                StoreDefaults();
                UpdateContextButtons();
                this.GetControl<UIOptionsTab>().SelectTab(0);
            }

            group.interactable = flag;
            group.blocksRaycasts = flag;
            // Reset on both show and hide. It runs after UpdateContextButtons, so that call reads
            // the value left by the previous SetActive.
            this.hasChanged = false;
        }
    }
}
