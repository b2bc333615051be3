/*
 * Drives the narrative quest panel, which it finds in the scene by name. It caches one row per
 * child of the main panel, each with a checkbox image and an info text, fills those rows from a
 * quest's objectives, and shows or clears the panel through a CanvasGroup's alpha. A two-state
 * status gates the flow: Show acts only when ready, Hide only when running, and Toggle can reveal
 * the panel only while a quest is shown. OnInfoChanged refreshes the rows for the shown quest,
 * matched by id. Update is polled every frame and plays a two-second pulsing blink after each
 * Show.
 */
using System.Collections;
using System.Collections.Generic;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services;
using UnityEngine;
using UnityEngine.UI;


namespace SydaVio.UI.Narrative
{
    public class UIQuestsWindow : BaseService
    {

            public enum Statuses
            {
                IsReadyToShow,
                IsRunning
            }


        List<Image>    checkboxes = new List<Image>();
        List<GameObject> items    = new List<GameObject>();
        List<Text>     texts      = new List<Text>();

        private Statuses status = Statuses.IsReadyToShow;

        public GameObject questWindowGameObject;
        private CanvasGroup canvasGroup;

        private Text titlText;

        private Sprite checkImage;
        private Sprite unCheckImage;

        private float blinkTimeout;

        private string title;
        public string questName;

        /// <summary>
        /// The scene is searched at construction, so a GameObject named Narrative with children
        /// title and mainpanel must already exist.
        /// </summary>
        public UIQuestsWindow() {
            questWindowGameObject = GameObject.Find("Narrative");
            canvasGroup = questWindowGameObject.GetComponent<CanvasGroup>();
            titlText    = questWindowGameObject.transform.FindChild("title").GetComponent<Text>();

            InitItems();

            checkImage = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/narrative/on.png");
            unCheckImage = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/narrative/off.png");
        }

        public void Toggle (bool flag) {

            if(!flag)
              canvasGroup.alpha = 0;
            else {
                // Reveal is refused while no quest is shown, so an idle panel stays invisible.
                if(status == Statuses.IsRunning)
                  canvasGroup.alpha = 1;
            }

        }

        private void InitItems() {
            var mainPanel = questWindowGameObject.transform.FindChild("mainpanel");
            for (int i = 0; i < mainPanel.childCount; i++) {
                items.Add(mainPanel.GetChild(i).gameObject);
                // Each row needs checkbox and info children; the three lists stay aligned by
                // index.
                checkboxes.Add(mainPanel.GetChild(i).FindChild("checkbox").GetComponent<Image>());
                texts.Add(mainPanel.GetChild(i).FindChild("info").GetComponent<Text>());
            }
        }

        /// <summary>
        /// Finishes within its first step. A second Show while a quest is running is ignored, so
        /// Hide must come first to switch quests.
        /// </summary>
        public IEnumerator Show(IQuestInterface quest) {

            var quests = quest.GetObjectives();
            


            if(status == Statuses.IsRunning)
               yield break;

            questName = quest.GetId();
            title = quest.GetHeader();
            titlText.text = title;
            for (int i = 0; i < items.Count; i++) {
                // Rows beyond the number of objectives are hidden, and objectives beyond the
                // number of rows are not shown. Any objective status other than RUNNING gets the
                // check sprite.
                if(quests.Length > i) {
                    items[i].SetActive(true);
                    checkboxes[i].sprite = quests[i].GetStatus() != eQuestStatus.RUNNING ? checkImage : unCheckImage;
                    texts[i].text = quests[i].GetObjective();
                } else {
                    items[i].SetActive(false);
                }
            }
            

            status = Statuses.IsRunning;


            canvasGroup.alpha = canvasGroup.alpha = 1;
            // Starts the two-second pulse that Update plays over the full alpha.
            Blink();

            yield break;
        }


        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            if(blinkTimeout > 0 && status == Statuses.IsRunning) {
                blinkTimeout-= Time.deltaTime;
                // Snaps to full alpha at the end, since the last pulse value may be dim.
                if(blinkTimeout <= 0) {
                    canvasGroup.alpha = 1;
                }
                else {
                    // Alpha pulses between 0.2 and 1.0. For example, at blinkTimeout 2, cos(6) is
                    // about 0.96, giving 0.96 * 0.8 + 0.2 ≈ 0.97.
                    canvasGroup.alpha = Mathf.Abs(Mathf.Cos(blinkTimeout*3)*0.8f) + 0.2f;
                }
            }
        }

        public void Blink() {
            blinkTimeout = 2;
        }

        public IEnumerator Hide() {

            if(status == Statuses.IsReadyToShow)
                yield break;

            // Clearing questName turns later OnInfoChanged calls for the old quest into no-ops.
            questName = "";
            canvasGroup.alpha = 0;

            title = null;

            foreach (var checkbox in checkboxes) {
                checkbox.sprite = unCheckImage;
            }
            foreach (var text in texts) {
                text.text = "";
            }

            status = Statuses.IsReadyToShow;


            yield break;
        }

        public void OnInfoChanged (IQuestInterface quest) {
               // Other quests are ignored. This repeats Show's row fill without touching status,
               // alpha or the blink.
               if(questName != quest.GetId())
                 return;

                var quests = quest.GetObjectives();

               title = quest.GetHeader();
               titlText.text = title;
               for (int i = 0; i < items.Count; i++) {
               if(quests.Length > i) {
                   items[i].SetActive(true);
                   checkboxes[i].sprite = quests[i].GetStatus() != eQuestStatus.RUNNING ? checkImage : unCheckImage;
                   texts[i].text = quests[i].GetObjective();
               } else {
                   items[i].SetActive(false);
               }
        }
               
        }



        /// <summary>
        /// True when no quest is shown, that is, when Show would act.
        /// </summary>
        public bool IsReady() {
            return status == Statuses.IsReadyToShow;
        }
    }
}
