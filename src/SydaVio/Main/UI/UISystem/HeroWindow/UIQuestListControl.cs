/*
 * Runs the hero window's quest list: one pooled row per running quest, a wrapping selection
 * cursor, and tracking of the selected quest. m_QuestList and m_ObjectList are parallel lists that
 * AddQuest and RemoveQuest grow and shrink together, so an index means the same quest in both.
 * Awake fills the list and subscribes to the quest service's add, status and info events. Each
 * repaint by MoveSelected broadcasts EVENT_QUEST_LIST_CHANGED with the selected quest. Mouse
 * clicks select rows at any time, while gamepad navigation, track and close act only while the
 * control has focus.
 */
using System.Collections.Generic;
using SydaVio.UI.UISystem.Base;
using SydaVio.QuestSystem;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Helpers;
using SydaVio.QuestSystem.Quests;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaVio.Main.UI.UISystem.HeroWindow
{
    internal class UIQuestListControl : UIControl
    {
        public const string EVENT_QUEST_LIST_CHANGED = "EVENT_QUEST_LIST_CHANGED";

        private List<GameObject> m_ObjectList = new List<GameObject>();

        private List<IQuestInterface> m_QuestList = new List<IQuestInterface>();

        /// <summary>
        /// -1 means nothing is selected yet; MoveSelected turns it into 0 once the list has rows.
        /// </summary>
        private int m_SelectedItem = -1;

        private ObjectPool m_Pool;

        public override void Awake()
        {
            base.Awake();
            // Rows are fetched from and released to this pool. AddQuest and the info handler read
            // UIQuestListElement from fetched rows, so child 0, the pool's template, gets that
            // component first.
            m_Pool = (ObjectPool)base.gameObject.AddComponent(typeof(ObjectPool));
            base.transform.GetChild(0).gameObject.AddComponent<UIQuestListElement>();
            m_Pool.Setup(base.transform.GetChild(0).gameObject, 10);
            
            SydaVio.QuestSystem.QuestSystem questService = GameController.Service<SydaVio.QuestSystem.QuestSystem>();
            
            IEnumerable<IQuestInterface> runningQuests = questService.GetRunningQuests();

            // Quests already running are added without notify, so no card or sound plays for them.
            foreach (IQuestInterface item in runningQuests)
            {
                AddQuest(item);
            }

            questService.OnQuestAdded += delegate(IQuestInterface quest)
            {
                AddQuest(quest, true);
            };
            questService.OnQuestStatusChanged += delegate(IQuestInterface quest)
            {
                // Any status other than NONE removes the row, and RemoveQuest then chooses the
                // card by status.
                if (quest.GetStatus() != eQuestStatus.NONE)
                {
                    RemoveQuest(quest);
                }
            };
            questService.OnQuestInfoChanged += delegate(IQuestInterface quest)
            {
                // Runs only while the main window and this control are active and the selection is
                // valid. It rebroadcasts the selected quest, which need not be the changed one,
                // and refreshes the changed quest's row header if that quest is listed.
                if (mainWindow != null && mainWindow.isActiveAndEnabled && base.isActiveAndEnabled && m_SelectedItem > -1 && m_SelectedItem < m_QuestList.Count)
                {
                    GlobalEvents.Execute("EVENT_QUEST_LIST_CHANGED", m_QuestList[m_SelectedItem]);
                    int num = m_QuestList.IndexOf(quest);
                    if (num > -1)
                    {
                        m_ObjectList[num].GetComponent<UIQuestListElement>().SetText(quest.GetHeader());
                    }
                }
            };
        }

        public void OnTrackCall()
        {
            AudioHelper.PostEvent("Play_MenuPressButton");
            Choice(m_SelectedItem);
            UpdateContextButtons();
        }

        /// <summary>
        /// New rows go to the end of both lists. MoveSelected(0) selects row 0 if nothing was
        /// selected and otherwise keeps the current selection.
        /// </summary>
        public void AddQuest(IQuestInterface quest, bool notify = false)
        {
            GameObject gameObject = m_Pool.Fetch();
            gameObject.SetActive(true);
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.GetComponent<UIQuestListElement>().SetText(quest.GetHeader());
            m_QuestList.Add(quest);
            m_ObjectList.Add(gameObject);
            MoveSelected(0);

            bool autoTrack = quest.GetAutoTrack();
            SydaVio.QuestSystem.QuestSystem mQuestService = GameController.Service<SydaVio.QuestSystem.QuestSystem>();

            // Tracks the new quest when none is tracked or the quest auto-tracks. With notify set,
            // a tracked quest gets a plain card and an untracked one gets a
            // CustomQuestNotificationCard that also carries its id.
            if (mQuestService.GetTrackingQuest() == null | autoTrack)
            {
                mQuestService.TrackQuest(quest);
                if (notify)
                {
                    GameController.Service<QuestNotificationService>().ShowCard(T._("_NARRATIVE_NEW_QUEST"), quest.GetHeaderWithoutTimer(), global::SydaVio.Services.QuestNotificationCard.ePriority.URGENT);
                    AudioHelper.PostEvent("Play_NewMission_Start");
                }
            }
            else if (notify)
            {
                CustomQuestNotificationCard card = new CustomQuestNotificationCard(quest.GetId(), T._("_NARRATIVE_NEW_QUEST"), quest.GetHeaderWithoutTimer(), global::SydaVio.Services.QuestNotificationCard.ePriority.URGENT);
                GameController.Service<QuestNotificationService>().ShowCard(card);
                AudioHelper.PostEvent("Play_NewMission_Start");
            }
        }

        public void RemoveQuest(IQuestInterface quest)
        {
            // Quests not in the list are ignored, and the row index is read before either list
            // shrinks.
            if (m_QuestList.IndexOf(quest) >= 0)
            {
                GameObject gameObject = m_ObjectList[m_QuestList.IndexOf(quest)];
                m_Pool.Release(gameObject);
                gameObject.SetActive(false);
                m_ObjectList.Remove(gameObject);
                m_QuestList.Remove(quest);
                // Re-clamps after the shrink. Example: with 3 rows and row 2 selected, removing
                // any row leaves 2 rows, so index 2 wraps to 0.
                MoveSelected(0);
                
                if (m_QuestList.Count == 0)
                {
                    GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIQuestDescriptionControl>().Reset();
                }

                SydaVio.QuestSystem.QuestSystem questService = GameController.Service<SydaVio.QuestSystem.QuestSystem>();
                // A removed tracked quest hands tracking on to the next quest.
                if (questService.IsTracking(quest))
                {
                    questService.UntrackQuest();
                    questService.TrackNextQuest();
                }

                // Timed-out quests leave silently; every other removal shows the completion card
                // and plays its sound.
                if(quest.GetStatus() != global::SydaVio.QuestSystem.Quests.eQuestStatus.TIMEOUT)
                {
                    AudioHelper.PostEvent("Play_NewMission_End");
                    GameController.Service<QuestNotificationService>().ShowCard(T._("_NARRATIVE_COMPLETE_QUEST"), quest.GetHeaderWithoutTimer(), global::SydaVio.Services.QuestNotificationCard.ePriority.URGENT);
                }
            }
        }

        public void Update()
        {
            // Click selection ignores focus. The repaint in MoveSelected still needs focus, so an
            // unfocused click only moves the index.
            if (Input.GetMouseButtonDown(0))
            {
                int slotIndexUnderCursor = GetSlotIndexUnderCursor();
                if (slotIndexUnderCursor > -1)
                {
                    m_SelectedItem = slotIndexUnderCursor;
                    AudioHelper.PostEvent("Play_MenuPressButton");
                    MoveSelected(0);
                }
            }

            if (!isFocus)
            {
                return;
            }

            if (GameController.instance.inputService.IsGamepad())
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

                if (GameController.instance.inputService.RightButtonWasPressed("herowindow"))
                {
                    Close();
                }

                if (GameController.instance.inputService.BottomButtonWasPressed("herowindow"))
                {
                    OnTrackCall();
                }
            }
        }

        public void Close()
        {
            AudioHelper.PostEvent("Play_CloseWindow");
            mainWindow.SetActive(false);
        }

        public void Testing(int index)
        {
            m_SelectedItem = index;
            // MoveSelected(0) clamps the given index: a negative index becomes 0, and 7 with 3
            // rows wraps to 0.
            MoveSelected();
        }

        private void MoveSelected(int delta = 0)
        {
            if (m_QuestList.Count == 0 || m_ObjectList.Count == 0)
            {
                return;
            }
            if (m_SelectedItem < 0)
            {
                m_SelectedItem = 0;
            }
            else
            {
                // Wraps in both directions. Example: with 3 rows, 0 minus 1 gives 2, and 2 plus 1
                // gives 0.
                m_SelectedItem += delta;
                if (m_SelectedItem < 0)
                {
                    m_SelectedItem = m_ObjectList.Count - 1;
                }
                if (m_SelectedItem >= m_ObjectList.Count)
                {
                    m_SelectedItem = 0;
                }
            }
            if (base.gameObject.activeInHierarchy && isFocus)
            {
                // The selected row gets opaque text and a visible highlight image; the other rows
                // get text at 0.5 alpha and an invisible image.
                for (int i = 0; i < m_ObjectList.Count; i++)
                {
                    m_ObjectList[i].GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, (i == m_SelectedItem) ? 1f : 0.5f);
                    m_ObjectList[i].GetComponentInChildren<Image>().color = new Color(1f, 1f, 1f, (i == m_SelectedItem) ? 1f : 0f);
                }
                GlobalEvents.Execute("EVENT_QUEST_LIST_CHANGED", m_QuestList[m_SelectedItem]);
            }
        }

        private void Choice(int delta)
        {
            // Tracks m_QuestList[delta], and does nothing while the list is empty.
            if (m_QuestList.Count != 0 && m_ObjectList.Count != 0)
            {
                GameController.Service<SydaVio.QuestSystem.QuestSystem>().TrackQuest(m_QuestList[delta]);
            }
        }

        public override void SetFocus(bool flag)
        {
            base.SetFocus(flag);
            if (flag)
            {
                // Gaining focus repaints the selection and rebuilds the context buttons; losing
                // focus does neither.
                MoveSelected();
                UpdateContextButtons();
            }
        }

        public void UpdateContextButtons()
        {
            if (GameController.instance.inputService.IsGamepad())
            {
                // The three arrays are matched by index. Gamepad adds a navigation hint with a
                // null callback, while mouse gets only track and close.
                SetupContextButtons(new string[3]{ "dpad", "3", "2" }, new string[3]{ "_MENU_NAVIGATION", "_TRACK", "_MENU_CLOSE" }, new UIContextButtonPanel.ContextButtonDelegate[3] { null, OnTrackCall, Close });
            }
            else
            {
                SetupContextButtons(new string[2] { "3", "2" }, new string[2] { "_TRACK", "_MENU_CLOSE" }, new UIContextButtonPanel.ContextButtonDelegate[2] { OnTrackCall, Close });
            }
        }

        public void OnActivateTab()
        {
            // Hands focus in the window named inventory-window to this control, and clears the
            // description when there are no quests.
            GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetFocus(this);
            if (m_QuestList.Count == 0)
            {
                GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIQuestDescriptionControl>().Reset();
            }
        }

        public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks)
        {
            GetControl<UIContextButtonPanel>("inventory-window", "content-buttons").SetupButtons(buttons, labels, callbacks);
        }

        private int GetSlotIndexUnderCursor()
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = Input.mousePosition;
            List<RaycastResult> list = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, list);
            for (int i = 0; i < list.Count; i++)
            {
                // Hits are checked in raycast order. Only a hit on a row object itself matches,
                // not a hit on one of its children, and -1 means no row was hit.
                int num = m_ObjectList.IndexOf(list[i].gameObject);
                if (num >= 0)
                {
                    return num;
                }
            }
            return -1;
        }
    }
}
