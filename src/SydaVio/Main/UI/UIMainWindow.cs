/*
 * Runs the tabbed main window: a set of ITabbedWindow panels found among its children and a
 * parallel list of UITab headers. Awake builds the tabs, selects the first one and hides the
 * window. Update maps input to hiding, tab cycling and the show/hide toggle. Toggle sets
 * visibility through the CanvasGroup and pushes the "inventory" input frame when the window is
 * shown, removing it when the window is hidden.
 */
using System.Linq;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.UI;
using SydaVio.UI.Interfaces;
using UnityEngine;

namespace SydaVio.Main.UI
{
    public class UIMainWindow : MonoBehaviourService
    {
        public ITabbedWindow[] tabContents;
        public global::System.Collections.Generic.List<UITab> tabs;
        public ITabbedWindow currentWindow;
        /// <summary>
        /// Index into both tabContents and tabs, so the two lists must line up by index.
        /// </summary>
        private int currentWindowId = 0;

        public const string input_layer = "inventory";

        public bool isVisible;

        public void Awake()
        {
            tabContents = GetComponentsInChildren<ITabbedWindow>();
            var tabParent = transform.FindChild("tabs");
            tabs = new global::System.Collections.Generic.List<UITab>();

            // Tabs are found by the names Tab0, Tab1 and so on up to childCount-1; missing names
            // are skipped, so a gap shifts later tabs down the list.
            for (int i = 0; i < tabParent.childCount; i++)
            {
                var trans = tabParent.Find("Tab" + i);
                if (trans != null)
                {
                    tabs.Add(trans.gameObject.AddComponent<UITab>());
                }
            }

            tabs.ForEach(x => x.Select(false));
            tabs[currentWindowId].Select(true);

            currentWindow = tabContents[currentWindowId];

            Toggle(false);
        }

        public void OnTabClicked(int idx)
        {
            // Jumps straight to a tab by reusing MoveWindow with no offset.
            currentWindowId = idx;
            MoveWindow(0);
        }

        /// <summary>
        /// Nothing happens if the current panel refuses to close. Otherwise the index wraps: with 3
        /// panels, +1 from 2 gives 0 and -1 from 0 gives 2.
        /// </summary>
        public void MoveWindow(int change)
        {
            if (currentWindow.RequestClose())
            {
                currentWindowId += change;
                if (currentWindowId >= tabContents.Length) currentWindowId = 0;
                if (currentWindowId < 0) currentWindowId = tabContents.Length - 1;

                currentWindow.Close();
                currentWindow = tabContents[currentWindowId];
                currentWindow.Open();

                tabs.ToList().ForEach(x => x.Select(false));
                tabs[currentWindowId].Select(true);
            }
        }

        public override void Update()
        {
            // The close keys are honoured only while the window is visible.
            if (isVisible && ((GameController.instance.inputService.RightButtonWasPressed(input_layer)
                               || Input.GetKeyDown(KeyCode.Escape)) || GameController.instance.inputService.LeftButtonWasPressed()))
            {
                Hide();
            }

            if (GameController.instance.inputService.LeftBumperWasPressed(input_layer) || Input.GetKeyDown(KeyCode.LeftArrow))
            {
                MoveWindow(-1);
            }
            if (GameController.instance.inputService.RightBumperWasPressed(input_layer) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                MoveWindow(1);
            }
            // Tab or the option button toggles visibility; showing the window reopens the current
            // panel.
            if (GameController.instance.inputService.OptionWasPressed("ignore")
                || GameController.instance.inputService.GetKeyDown(KeyCode.Tab, "ignore"))
            {
                if (isVisible)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }
        }

        public void Show()
        {
            Toggle(true);
            currentWindow.Open();
        }

        /// <summary>
        /// Hiding respects RequestClose, so a panel can keep the window open.
        /// </summary>
        public void Hide()
        {
            if (currentWindow.RequestClose())
            {
                currentWindow.Close();
                Toggle(false);
            }
        }

        /// <summary>
        /// The CanvasGroup's interactable flag holds the previous state. Because of that, the input
        /// frame is pushed only when the window goes from hidden to shown and removed only on the
        /// reverse, so repeated calls with the same flag do not stack frames.
        /// </summary>
        public void Toggle(bool flag)
        {
            var group = GetComponent<CanvasGroup>();

            if(flag && !group.interactable)
            {
                GameController.instance.inputService.PushFrame(input_layer);
            }
            else if(!flag && group.interactable)
            {
                GameController.instance.inputService.RemoveFrame(input_layer);
            }

            group.alpha = flag ? 1 : 0;
            group.interactable = flag;
            group.blocksRaycasts = flag;

            isVisible = flag;
        }
    }
}
