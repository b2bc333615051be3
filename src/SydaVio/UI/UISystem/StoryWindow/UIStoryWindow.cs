/*
 * Modal story popup. ShowStory opens it, fills the header and content controls, installs one close
 * button, pauses the game and stores a callback. Close, reached by that button, Escape or the
 * gamepad right button, hides the window, unpauses the game and runs the callback.
 */
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Libs.Input; 
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.UI.UISystem.StoryWindow
{
    class UIStoryWindow : UIWindow
    {
        public const string inputlayer = "storywindow";

        public override void Awake()
        {
            base.Awake();
            UIStoryHeader header = CreateControl<UIStoryHeader>("header");
            UIStoryContent content_header = CreateControl<UIStoryContent>("content");
            UIContextButtonPanel panel = (UIContextButtonPanel)CreateControl(typeof(UIContextButtonPanel), "content-buttons");

            SydaVio.Core.GameController.instance.inputService.DropEvent();
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);
            // Pushed once per open and removed on close; Update queries input against this frame
            // name.
            if (!SydaVio.Core.GameController.instance.inputService.ContainsFrame(inputlayer) & flag)
            {
                SydaVio.Core.GameController.instance.inputService.PushFrame(inputlayer);
            }
            if (!flag)
            {
                SydaVio.Core.GameController.instance.inputService.RemoveFrame(inputlayer);
            }
        }

        public void Update()
        {
            if (base.isActiveAndEnabled)
            {
                if (SydaVio.Core.GameController.instance.inputService.RightButtonWasPressed(inputlayer) || SydaVio.Core.GameController.instance.inputService.GetKeyDown(KeyCode.Escape, inputlayer))
                {
                    Close();
                }
            }
        }

        public CloseDelegate closeDelegate = null;

        public void ShowStory(string header, string content, CloseDelegate closeCallback)
        {
            SetActive(true);
            GetControl<UIStoryHeader>().SetText(T._(header));
            GetControl<UIStoryContent>().SetText(T._(content));

            this.SetupContextButtons(
            new string[] { "2" },
            new string[] { "_MENU_CLOSE" },
            new UIContextButtonPanel.ContextButtonDelegate[] { this.Close });

            // This pause is undone by the unpause in Close.
            SydaVio.Core.GameController.Pause(true);
            closeDelegate = closeCallback;
        }

        public void Close()
        {
            SetActive(false);
            SydaVio.Core.GameController.Pause(false);
            // The callback runs at most once per ShowStory because it is cleared after the call; a
            // second Close only hides the window and unpauses.
            if (closeDelegate != null)
            {
                closeDelegate();
                closeDelegate = null;
            }
        }

        /// <summary>
        /// Does nothing when the window has no button panel control.
        /// </summary>
        public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks = null) {
            UIContextButtonPanel panel = this.GetControl<UIContextButtonPanel>();
            if (panel != null) {
                panel.SetupButtons(buttons, labels, callbacks);
            }
        }

        public delegate void CloseDelegate();
    }
}
