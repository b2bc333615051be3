/*
 * Builds the row of option tabs, translates their labels and broadcasts which tab is chosen. Each
 * UIRefHelper child is one tab, and its id is the tag sent with EVENT_TAB_CHANGED, which the
 * options controller uses to load that tab's options. Selection comes from button clicks, gamepad
 * triggers or index calls. m_SelectedItem keeps the current index so trigger navigation and
 * ReselectTab can continue from it, skipping tabs whose GameObject is inactive.
 */
using System.Linq;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.UI.UISystem.Base;
using SydaVio.Helpers;
using SydaVio.Libs.Input;
using UnityEngine;

namespace SydaVio.UI.UISystem.OptionsMenu
{
    class UIOptionsTab : UIControl
    {
        public const string EVENT_TAB_CHANGED = "EVENT_OPTION_TAB_CHANGED";

        private UIRefHelper[] helpers;
        private string[] labelKeys;

        public void Awake()
        {
            base.Awake();

            Transform container = this.transform.FindTransformByName("tab-container");

            // The label text set in the scene is kept as the translation key, so Retranslate can
            // translate it again later.
            this.helpers = this.transform.GetComponentsInChildren<UIRefHelper>();
            this.labelKeys = new string[this.helpers.Length];

            for (int i = 0; i < this.helpers.Length; i++)
            {
                var button = this.helpers[i].gameObject.GetComponent<UnityEngine.UI.Button>();
                this.labelKeys[i] = button.GetComponentInChildren<UnityEngine.UI.Text>().text;
                button.GetComponentInChildren<UnityEngine.UI.Text>().text = T._(this.labelKeys[i]);

                // Copied into a local declared inside the loop so each listener keeps its own id.
                // Reading helpers[i] inside the lambda would see i after the loop had ended.
                string tmpValue = this.helpers[i].id;
                button.onClick.AddListener((() =>
                {
                    this.Select(tmpValue);
                     AudioHelper.PostEvent("Play_MenuPressButton");
                }));
            }

            this.Select(helpers[0].id);
        }

        public void DeactivateAllTabs()
        {
            foreach (var uiTab in helpers)
            {
                uiTab.gameObject.SetActive(false);
            }
        }

        public void SetActiveTab(int tabIdx)
        {
            this.helpers[tabIdx].gameObject.SetActive(true);
        }

        public void Update()
        {
            var input = Libs.Input.InputService.instance;
            if (input.IsGamepad())
            {
                if (input.RightTriggerWasPressed(UIOptionsWindow.inputlayer))
                {
                    MoveSelected(1);
                    AudioHelper.PostEvent("Play_MenuPressButton");
                }
                if (input.LeftTriggerWasPressed(UIOptionsWindow.inputlayer))
                {
                    MoveSelected(-1);
                    AudioHelper.PostEvent("Play_MenuPressButton");
                }
            }
        }

        public void SelectTab(int idx)
        {
            this.Select(this.helpers[idx].id);
        }

        public void ReselectTab()
        {
            this.SelectTab(m_SelectedItem);
        }

        /// <summary>
        /// The event goes out before the restyle, whether or not the owner tab is active. Only
        /// active tabs are restyled and can become m_SelectedItem, so an inactive owner leaves the
        /// previous index in place.
        /// </summary>
        private void Select(string owner)
        {
            GlobalEvents.Execute(UIOptionsTab.EVENT_TAB_CHANGED, owner);
            for (int i = 0; i < this.helpers.Length; i++)
            {
                if (this.helpers[i].gameObject.activeSelf)
                {
                    this.helpers[i].GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, (this.helpers[i].id == owner ? 1 : 0) );

                    this.helpers[i].GetComponentInChildren<UnityEngine.UI.Text>().color =
                        (this.helpers[i].id == owner) ? Color.white : new Color(1, 1, 1, 0.5f);
                    this.helpers[i].GetComponentInChildren<UnityEngine.UI.Outline>().enabled = this.helpers[i].id == owner;

                    if (this.helpers[i].id == owner)
                    {
                        m_SelectedItem = i;
                    }
                }
            }
        }

        public void Retranslate()
        {
            var helper = this.helpers;

            for (int i = 0; i < helper.Length; i++)
            {
                var button = helper[i].gameObject.GetComponent<UnityEngine.UI.Button>();
                button.GetComponentInChildren<UnityEngine.UI.Text>(true).text = T._(this.labelKeys[i]);
            }
        }

        #region Navigation
        /// <summary>
        /// A value of -1 means nothing is chosen yet. Select sets it to the active tab whose id
        /// matches.
        /// </summary>
        private int m_SelectedItem = -1;

        public void MoveSelected(int delta)
        {
            // While nothing is selected, a move only selects tab 0, whatever the delta is.
            if (m_SelectedItem < 0)
            {
                m_SelectedItem = 0;
                this.Select(helpers[m_SelectedItem].id);
                return;
            }
            m_SelectedItem += delta;
            // Steps over inactive tabs, and leaving either end wraps to the nearest active tab
            // from the other side. With four tabs where tab 2 is inactive, 1 + 1 skips to 3, and 3
            // + 1 reaches 4 and wraps to the first active tab.
            while (m_SelectedItem >= 0 && m_SelectedItem < this.helpers.Length && !helpers[m_SelectedItem].gameObject.activeSelf)
            {
                m_SelectedItem += delta;
            }

            if (m_SelectedItem < 0)
            {
                for (int i = helpers.Length - 1; i >= 0; i--)
                {
                    if (this.helpers[i].gameObject.activeSelf)
                    {
                        m_SelectedItem = i;
                        break;
                    }
                }
            }

            if (m_SelectedItem >= this.helpers.Length)
            {
                for (int i = 0; i < helpers.Length; i++)
                {
                    if (this.helpers[i].gameObject.activeSelf)
                    {
                        m_SelectedItem = i;
                        break;
                    }
                }
            }

            this.Select(helpers[m_SelectedItem].id);
        }
        #endregion
    }
}
