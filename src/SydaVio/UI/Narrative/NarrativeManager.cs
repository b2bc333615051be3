/*
 * Queues on-screen narrative popups and shows them one at a time. NarrativeManager keeps its list
 * sorted by priority. Its Update, which runs every frame because NeedUpdate returns true, starts
 * the Show coroutine of the highest-priority entry on GameController.instance once nothing is
 * running and the pause after the last popup has passed. Each window writes its content into a
 * shared scene panel found by name, fades it in, waits, fades it out and then calls OnEnd.
 * ShowInfo wires OnEnd to OnEndShowing, which frees the manager for the next entry.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SydaVio.Core;

namespace SydaVio.UI.Narrative
{
    public class NarrativeManager : Services.BaseService
    {
        /// <summary>
        /// Kept in ascending priority order by Enqueue; Dequeue takes the tail, so the highest
        /// priority is shown first.
        /// </summary>
        public List<INarrative> narratives = new List<INarrative>();

        public enum Statuses
        {
            IsReadyToShow,
            IsRunning
        }

        /// <summary>
        /// Stays IsRunning from the moment a window starts until OnEndShowing is called, so a
        /// window whose OnEnd is not wired to OnEndShowing would stop the queue.
        /// </summary>
        private Statuses status = Statuses.IsReadyToShow;
        /// <summary>
        /// Starts at 0, which is still &gt;= 0, so Update skips its first call. After a popup ends
        /// it is set to 1, giving about one second before the next popup.
        /// </summary>
        private float timeout;

        /// <summary>
        /// Inserts before the first entry whose priority is &gt;= the new one. With equal
        /// priorities, the newer entry lands nearer the head, so Dequeue shows equal entries oldest
        /// first. For example, enqueueing a then b, both with priority 0, gives [b, a], and a is
        /// shown first.
        /// </summary>
        public void Enqueue(UINarrativeSimpleWindow window) {

            bool added = false;

                    for (int i = 0; i < narratives.Count; i++) {
                if (narratives[i].GetPriority() >= window.priority) {
                    narratives.Insert(i, window);
                    added = true;
                    break;
                }
            }

            if (!added) {
                narratives.Add(window);
            }

            // Only entries with priority below -1 can be dropped, at most one per call, and only
            // when more than two are queued. For example, [x(-2), y(0), z(0)] loses x.
            if ((narratives[0].GetPriority() < -1) && (narratives.Count > 2)) {
                narratives.RemoveAt(0);
            }

            
        }

        /// <summary>
        /// Throws on an empty list; Update only calls it when Count &gt; 0.
        /// </summary>
        public INarrative Dequeue()
        {
            var val = narratives[narratives.Count-1];
              narratives.RemoveAt (narratives.Count-1);
            
            return val;
        }

        /// <summary>
        /// Builds a window titled "Information" with the information icon. It subscribes
        /// OnEndShowing so the manager resumes once the window fades out.
        /// </summary>
        public void ShowInfo(string text, float duration, int priority = -1) {
            INarrative nar = new UINarrativeSimpleWindow("Information", GameController.instance.gameFacadeInstance.textureDatabase.GetSprite("data/textures/icons/narrative/information__icon.png"), text, duration, priority);
                    ((UINarrativeSimpleWindow)nar).OnEnd += OnEndShowing;
            Enqueue(nar as UINarrativeSimpleWindow);
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {

            // While the post-popup pause lasts, it counts down by frame time and shows nothing.
            if(timeout >= 0) {
                timeout -= Time.deltaTime;
                return;
            }

                     // The IsRunning flag is set before the coroutine starts, so later frames
                     // cannot start a second popup over the shared panel.
                     if ((status == Statuses.IsReadyToShow) && (narratives.Count > 0)) {
                 status = Statuses.IsRunning;
                GameController.instance.StartCoroutine(Dequeue().Show());
            }
        }

        /// <summary>
        /// Invoked through OnEnd after the fade-out. It sets the one-second gap and then reopens
        /// the queue.
        /// </summary>
        public void OnEndShowing()
        {
            timeout = 1;
            status = Statuses.IsReadyToShow;
        }
    }

            /// <summary>
            /// Every instance writes into the same "FastMessage" panel, so only one may be showing
            /// at a time.
            /// </summary>
            public class UINarrativeSimpleWindow : INarrative {

        public delegate void OnEndCallback();
        
        Text text;
        Text titleText;
        Image imageBig;
        CanvasGroup canvasGroup;

        GameObject narrativeNewQuestPanel;

        string questName;

        float duration;
        string title;
        Sprite bigIcon;
        /// <summary>
        /// Public so that Enqueue can compare against it directly; GetPriority returns the same
        /// value.
        /// </summary>
        public int priority;

        public OnEndCallback OnEnd;

        /// <summary>
        /// Alpha change per frame. 0.15 reaches 1 after seven steps, so each fade lasts about seven
        /// frames.
        /// </summary>
        float timeStep = 0.15f;

        /// <summary>
        /// The questName argument becomes the panel's description text. GameObject.Find only sees
        /// active objects, so the panel must be active when this runs.
        /// </summary>
        public UINarrativeSimpleWindow(string title, Sprite firstIcon, string questName, float duration, int priority = -1) {
            this.priority = priority;

            narrativeNewQuestPanel = GameObject.Find("FastMessage");

            imageBig         = narrativeNewQuestPanel.transform.Find("icon").GetComponent<Image>();
            titleText        = narrativeNewQuestPanel.transform.Find("title").GetComponent<Text>();

            canvasGroup      = narrativeNewQuestPanel.gameObject.GetComponent<CanvasGroup>();

            text = narrativeNewQuestPanel.transform.Find("discription").GetComponent<Text>();
            
            this.duration = duration;
            
                     this.questName = questName;
                  bigIcon = firstIcon;
               
            this.title = title;
        }

        public int GetPriority() {
            return priority;
        }

        /// <summary>
        /// Alpha, interaction and raycast blocking are reset first, so a reused panel always starts
        /// hidden.
        /// </summary>
        public IEnumerator Show()
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            imageBig.sprite = bigIcon;
            titleText.text = title;
            text.text = questName;
            while (canvasGroup.alpha < 1) {
                canvasGroup.alpha = canvasGroup.alpha+timeStep;
                yield return new WaitForEndOfFrame();
            }

                   canvasGroup.blocksRaycasts = true;
             canvasGroup.interactable = true;
           


            // Waits in scaled time, so a zero timeScale holds the popup on screen.
            yield return new WaitForSeconds(duration);

                        while (canvasGroup.alpha > 0) {
                canvasGroup.alpha = canvasGroup.alpha-timeStep;
                yield return new WaitForEndOfFrame();
            }

                      canvasGroup.blocksRaycasts = false;
                      canvasGroup.interactable = false;

                       // The callback runs only after the fade-out ends, which is what keeps the
                       // manager's one-popup-at-a-time state correct.
                       if(OnEnd != null)
                           OnEnd();
        }


    }

    /// <summary>
    /// Shows a title, a big icon, an optional small icon and up to three checkbox rows in the
    /// "Narrative2" panel.
    /// </summary>
    public class UINarrativeWindowWithCheckboxes : INarrative {

        public delegate void OnEndCallback();

        Text titleText;
        Image imageBig;
        Image imageSmall;
        CanvasGroup canvasGroup;



        float duration;
        string title;
        Sprite bigIcon;
        Sprite smallIcon;

        List<Image> checkboxImages = new List<Image>();
        List<Text> texts = new List<Text>();
        List<CanvasGroup> canvasGroups = new List<CanvasGroup>();

        Sprite checkImage;
        Sprite unCheckImage;

        List<string> contents;
        List<bool> statuses;

        public OnEndCallback OnEnd;

        float timeStep = 0.15f;

        GameObject narrative;

        /// <summary>
        /// Each statuses[i] is read alongside contents[i], so statuses needs at least as many
        /// entries as the rows shown.
        /// </summary>
        public UINarrativeWindowWithCheckboxes(string title, Sprite firstIcon, Sprite nextIcon, float duration, List<string> contents, List<bool> statuses) {


            this.duration = duration;
            bigIcon = firstIcon;
            smallIcon = nextIcon;
            this.title = title;
            this.statuses = statuses;
            this.contents = contents;

            narrative                   = GameObject.Find("Narrative2");

            imageBig                    = narrative.transform.Find("icon").GetComponent<Image>();
            imageSmall                  = narrative.transform.Find("small_icon").GetComponent<Image>();
            titleText                   = narrative.transform.Find("title").GetComponent<Text>();
            canvasGroup                 = narrative.gameObject.GetComponent<CanvasGroup>();

            // Expects children panel1 to panel3, each holding "Image" and "Text"; list index 0
            // maps to panel1.
            for (int i = 1; i < 4; i++) {
                var nar = narrative.transform.Find("panel" + i).transform;

                canvasGroups.Add(nar.GetComponent<CanvasGroup>());

                checkboxImages.Add(nar.transform.Find("Image").transform.GetComponent<Image>());
                texts.Add(nar.transform.Find("Text").transform.GetComponent<Text>());
            }

            // The panel is hidden here because Show fades in from the current alpha without
            // resetting it first.
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            checkImage = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/narrative/on.png");
            unCheckImage = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/narrative/off.png");



        }

        /// <summary>
        /// The priority is fixed at -1, the same as ShowInfo's default.
        /// </summary>
        public int GetPriority() {
            return -1;
        }

        public IEnumerator Show()
        {


            imageBig.sprite = bigIcon;
            imageSmall.sprite = smallIcon;
            titleText.text = title;
            // A null small icon hides the image instead of showing an empty sprite.
            imageSmall.enabled = smallIcon != null;


            // Rows past contents.Count are made invisible and non-interactive. Entries beyond the
            // third are not shown.
            for (int i = 0; i < 3; i++) {

                if(contents.Count> i) {
                    canvasGroups[i].alpha = 1;
                    canvasGroups[i].interactable = true;
                    canvasGroups[i].blocksRaycasts = true;

                    checkboxImages[i].sprite = statuses[i] ? checkImage : unCheckImage;

                    texts[i].text = contents[i];
                } else {
                    canvasGroups[i].alpha = 0;
                    canvasGroups[i].interactable = false;
                    canvasGroups[i].blocksRaycasts = false;
                }
            }


            while (canvasGroup.alpha < 1) {
                canvasGroup.alpha = canvasGroup.alpha+timeStep;
                yield return new WaitForEndOfFrame();
            }

            


            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;

            yield return new WaitForSeconds(duration);

            while (canvasGroup.alpha > 0) {
                canvasGroup.alpha = canvasGroup.alpha-timeStep;
                yield return new WaitForEndOfFrame();
            }

            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;

            if(OnEnd != null)
                OnEnd();
        }


    }
}
