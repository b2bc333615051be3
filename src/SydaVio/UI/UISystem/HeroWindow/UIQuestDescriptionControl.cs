/*
 * Fills a quest panel when EVENT_QUEST_LIST_CHANGED fires, with a quest object or null as the
 * first parameter. Awake loads the check sprites, finds the text fields and caches the objective
 * and reward row transforms. OnQuestSelected first clears everything through Reset, then writes
 * the header and description. It then shows one checkbox row per objective, with a check mark for
 * every objective that is no longer running.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SydaVio.UI.UISystem.Base;
using SydaVio.Core;
using SydaVio.QuestSystem.Quests;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.QuestSystem;

namespace SydaVio.UI.UISystem.HeroWindow
{
    class UIQuestDescriptionControl : UIControl
    {
        private Text m_HeaderText;
        private Text m_InfoText;
        private Text m_TasksText;

        private Transform[] m_Objectives;

        private Transform m_RewardHeader;
        private Transform[] m_Rewards;

        private Sprite checkImage;
        private Sprite unCheckImage;

        public override void Awake()
        {
            base.Awake();

            checkImage = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/jornal/check_on.png");
            unCheckImage = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/jornal/check_off.png");

            m_HeaderText = transform.Find("header").GetComponentInChildren<Text>();
            m_InfoText = transform.Find("description/info").GetComponentInChildren<Text>();
            m_TasksText = transform.Find("description/tasks").GetComponentInChildren<Text>();

            Transform objectivesRoot = transform.Find("description/checkboxes");
            m_Objectives = new Transform[objectivesRoot.childCount];

            for(int i = 0; i < objectivesRoot.childCount; i++)
                m_Objectives[i] = objectivesRoot.GetChild(i);

            m_RewardHeader = transform.Find("reward-header");

            Transform rewardsRoot = transform.Find("reward-list");
            m_Rewards = new Transform[rewardsRoot.childCount];

            for(int i = 0; i < rewardsRoot.childCount; i++)
                m_Rewards[i] = rewardsRoot.GetChild(i);

            // Takes param[0] as the quest; a null quest leaves the panel cleared.
            GlobalEvents.AttachToEvent("EVENT_QUEST_LIST_CHANGED", OnQuestSelected);

            // Hides the reward list container for the panel's whole life; Reset hides only the
            // reward header and rows.
            rewardsRoot.gameObject.SetActive(false);
        }

        void OnQuestSelected(string event_name, object[] param)
        {
            IQuestInterface obj = (IQuestInterface)param[0];

            Reset();

            if (obj == null)
                return;

            m_HeaderText.text = obj.GetHeader();            
            m_InfoText.text = obj.GetDescription();

            IQuestInterface[] tasks = obj.GetObjectives();

            // "Tasks:" appears only when there are objectives. Objective i uses row i, so there
            // must be no more objectives than rows.
            if (tasks.Length > 0)
            {
                m_TasksText.text = "Tasks:";

                for (int i = 0; i < tasks.Length; i++)
                {
                    m_Objectives[i].gameObject.SetActive(true);
                    m_Objectives[i].GetComponentInChildren<Text>().text = tasks[i].GetObjective();
                    m_Objectives[i].Find("icon").gameObject.GetComponent<Image>().sprite =
                        tasks[i].GetStatus() != eQuestStatus.RUNNING ? checkImage : unCheckImage;
                }
            }

            Item[] rewards = new Item[0];

            if (rewards.Length > 0)
            {
                m_RewardHeader.gameObject.SetActive(true);

                for (int i = 0; i < rewards.Length; i++)
                {
                    m_Rewards[i].GetComponentInChildren<Image>().sprite = rewards[i].GetItemIconForInventory();
                    m_Rewards[i].GetComponentInChildren<Text>().text = rewards[i].GetTextName() + (rewards[i].Count > 1 ? " (" + rewards[i].Count + ")" : "");
                }
            }

        }

        /// <summary>
        /// Empties the texts and hides the reward header, objective rows and reward rows.
        /// </summary>
        public void Reset()
        {
            m_HeaderText.text = "";
            m_InfoText.text = "";
            m_TasksText.text = "";

            m_RewardHeader.gameObject.SetActive(false);

            for (int i = 0; i < m_Objectives.Length; i++)
                m_Objectives[i].gameObject.SetActive(false);
            for (int i = 0; i < m_Rewards.Length; i++)
                m_Rewards[i].gameObject.SetActive(false);
        }
    }
}
