/*
 * Drives an on-screen dialogue window found by name in the scene: it shows an NPC line and icon,
 * fills a fixed pool of answer slots, tracks the selected slot and reports the chosen answer
 * through callbacks. The constructor attaches a DialogueAnswer to each child of the "answers"
 * container, so the scene layout fixes the slot count. Callers fill content with
 * SetDialogueReplica or ShowAnswers, and Update must run every frame. Update reads input only
 * while the "dialogue" input frame is active, which Show pushes and Hide removes. Slots holding a
 * transition fire OnChooseAnswer; slots filled by ShowAnswers have no target and fire
 * OnChooseAnswerId with the slot index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using SydaVio.Helpers;
using SydaVio.Core;
using UnityEngine.EventSystems;

namespace SydaVio.DialogueSystem
{
    public class DialogueUISystem
    {

        GameObject dialogueWindow;
        /// <summary>
        /// Parallel to answersGameObjects: index i in both arrays refers to the same child of the
        /// answers container.
        /// </summary>
        DialogueAnswer[] answers;
        GameObject[] answersGameObjects;
        Image icon;
        Text text;
        /// <summary>
        /// Index into answers of the highlighted slot; ChooseAnswer reads it, and hover, stick and
        /// D-pad input change it.
        /// </summary>
        int selectedIdx;


        /// <summary>
        /// Name of the input frame pushed by Show and removed by Hide; every input query in Update
        /// is made against this layer.
        /// </summary>
        public const string input_layer = "dialogue";

        public delegate void OnChooseAnswerCallback(DialogueTransition transition);
        public delegate void OnChooseAnswerIdCallback(int id);

        /// <summary>
        /// Fired when the chosen slot carries a DialogueTransition, which happens after SetAnswers.
        /// </summary>
        public OnChooseAnswerCallback OnChooseAnswer;
        /// <summary>
        /// Fired with the slot index when the chosen slot has no transition, which happens after
        /// ShowAnswers.
        /// </summary>
        public OnChooseAnswerIdCallback OnChooseAnswerId;


        public DialogueUISystem()
        {
            // GameObject.Find only returns active objects, so the window must be active in the
            // scene when this object is constructed.
            dialogueWindow = GameObject.Find("ui-dialogues");
            text = dialogueWindow.transform.Find("talks/Text").GetComponent<Text>();
            icon = dialogueWindow.transform.Find("icon_top/icon").GetComponent<Image>();

            var container = dialogueWindow.transform.Find("answers");
            answers = new DialogueAnswer[container.childCount];
            answersGameObjects = new GameObject[container.childCount];
            for (int i = 0; i < answers.Length; i++)
            {
                // A component is added per child at construction, so constructing a second
                // instance would add a second DialogueAnswer to the same children.
                answers[i] = container.GetChild(i).gameObject.AddComponent<DialogueAnswer>();
                answersGameObjects[i] = container.GetChild(i).gameObject;
            }
            // Starts hidden, so the window is invisible and its input frame is absent until Show
            // is called.
            Hide();
        }

        /// <summary>
        /// Set by SetAnswers and cleared by ShowAnswers, so GetTransitions returns null while plain
        /// phrases are shown.
        /// </summary>
        List<DialogueTransition> currentTransitions;
        public void Hide()
        {
            var group = dialogueWindow.GetComponent<CanvasGroup>();

            // Hides through the CanvasGroup instead of deactivating the object, so the window
            // stays active and GameObject.Find and child lookups keep working.
            group.alpha = 0.0f;
            group.blocksRaycasts = false;
            group.interactable = false;

            foreach (var a in answers)
            {
                a.SetSelected(false);
            }
            // Removing the frame stops Update from reacting to input while the window is hidden.
            GameController.instance.inputService.RemoveFrame(input_layer);
        }

        public void Show(string iconPath = null)
        {
            // Pushed before the window becomes visible so that Update's CheckLayer passes from the
            // next frame.
            GameController.instance.inputService.PushFrame(input_layer);

            var group = dialogueWindow.GetComponent<CanvasGroup>();

            if (!string.IsNullOrEmpty(iconPath))
            {
                icon.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(iconPath);
            }
            group.alpha = 1.0f;
            group.blocksRaycasts = true;
            group.interactable = true;





            // Every Show resets the highlight to the first slot.
            SelectAnswer(0);
        }

        /// <summary>
        /// Highlights exactly the slot at idx and clears every other slot; an idx outside
        /// 0..Length-1 leaves all slots unhighlighted.
        /// </summary>
        public void SelectAnswer(int idx)
        {
            selectedIdx = idx;

            for (int i = 0; i < answers.Length; i++)
            {
                answers[i].SetSelected(i == selectedIdx);
            }
        }

        public void Update()
        {
            // All input handling depends on the dialogue frame; with another frame active, nothing
            // is selected or chosen.
            if (GameController.instance.inputService.CheckLayer(input_layer))
            {
                if (GameController.instance.inputService.IsGamepad())
                {
                    // Navigation runs before the confirm check, so a move and a confirm in the
                    // same frame choose the newly selected slot.
                    ProcessGamepadNavigation();

                    if (GameController.instance.inputService.BottomButtonWasPressed(input_layer))
                    {
                        ChooseAnswer();
                    }

                }
                else
                {
                    // Hover drives the selection; -1 means the cursor is over no slot, and the
                    // current selection is then kept.
                    int idx = GetSlotIndexUnderCursor();
                    if (idx != selectedIdx && idx > -1)
                    {
                        SelectAnswer(idx);
                    }
                    // A click only chooses when the cursor is over a slot, and hover has already
                    // moved selectedIdx to that slot above.
                    if (Input.GetMouseButtonDown(0))
                    {
                        if (idx > -1)
                        {
                            ChooseAnswer();
                        }
                    }

                }

            }
        }


        /// <summary>
        /// Steps the selection by dt and wraps it within the active slots. This relies on the
        /// active slots being the leading ones, as ShowAnswers and SetAnswers activate them from
        /// index 0. With 3 active slots, 2 + 1 wraps to 0 and 0 - 1 wraps to 2.
        /// </summary>
        public void MoveSelected(int dt)
        {
            selectedIdx += dt;

            int count = 0;
            for (int i = 0; i < answers.Length; i++)
            {
                if (answers[i].gameObject.activeSelf)
                {
                    count++;
                }
            }

            if (selectedIdx >= count) selectedIdx = 0;
            if (selectedIdx < 0) selectedIdx = count - 1;

            SelectAnswer(selectedIdx);
        }

        /// <summary>
        /// Latch that allows one step per stick push; it clears only once the stick returns below
        /// 0.2 magnitude, so a held stick does not scroll.
        /// </summary>
        bool isStickMoved;
        public void ProcessGamepadNavigation()
        {
            // The z component is treated as the vertical axis below: positive is up, negative is
            // down.
            var stateStick = GameController.instance.inputService.LeftStickValues(input_layer);
            //Hack
            if (stateStick.magnitude < 0.2f)
            {
                // While the stick is idle, a D-pad press fakes a full deflection on z so it goes
                // through the same step and latch logic. If both directions are pressed, up wins
                // because it is written last.
                if (GameController.instance.inputService.DPadDawnWasPressed(input_layer))
                {
                    stateStick.z = -1;
                }

                if (GameController.instance.inputService.DPadUpWasPressed(input_layer))
                {
                    stateStick.z = 1;
                }
            }

            // Magnitudes between 0.2 and 0.4 neither step nor reset the latch. A mostly horizontal
            // push also sets the latch without moving the selection.
            if (stateStick.magnitude > 0.4f && !isStickMoved)
            {
                // Up moves toward index 0, since slot order runs top to bottom.
                if (stateStick.z > 0.4f)
                {
                    MoveSelected(-1);
                }
                else
                if (stateStick.z < -0.4f)
                {
                    MoveSelected(1);
                }
                isStickMoved = true;
            }
            else
                if (stateStick.magnitude < 0.2f)
            {
                isStickMoved = false;
            }
        }

        public int GetSlotIndexUnderCursor()
        {
            // Raycasts every UI graphic under the mouse position and returns the first hit, in
            // RaycastAll's order, that is one of the answer slot objects.
            PointerEventData pEvent = new PointerEventData(EventSystem.current);
            pEvent.position = Input.mousePosition;



            List<RaycastResult> results = new List<RaycastResult>();

            EventSystem.current.RaycastAll(pEvent, results);

            for (int i = 0; i < results.Count; i++)
            {
                int index = Array.IndexOf(answersGameObjects, results[i].gameObject);
                if (index > -1)
                {
                    return index;
                }
            }

            return -1;
        }


        public void ChooseAnswer()
        {
            // The click sound plays on every choice, before the callback.
            AudioHelper.PostEvent("Play_DialogClick");

            // The slot's target decides the callback: a transition goes to OnChooseAnswer, and no
            // target reports the index through OnChooseAnswerId.
            if (answers[selectedIdx].target != null)
            {
                if (OnChooseAnswer != null)
                    OnChooseAnswer(answers[selectedIdx].target);
            }
            else
            {
                OnChooseAnswerId(selectedIdx);
            }
        }

        /// <summary>
        /// Sets the NPC line first and then the answers. Neither step shows the window, so Show
        /// must still be called.
        /// </summary>
        public void SetDialogueReplica(DialogueNode node, List<DialogueTransition> transitions)
        {
            SetNpcText(node);
            SetAnswers(transitions);
        }

        public void SetNpcText(DialogueNode node)
        {
            // A null node or empty content hides the text component instead of showing an empty
            // line.
            if (node != null && !string.IsNullOrEmpty(node.content))
            {
                text.enabled = true;

                if (node.globalContext != null)
                {
                    // node.content is passed as both arguments of the lookup; with a globalContext
                    // present, the result is also run through TemplateTranslated.
                    text.text = TranslationsDataBase.GetString(node.content, node.content).TemplateTranslated(node.globalContext);
                }
                else
                    text.text = TranslationsDataBase.GetString(node.content, node.content);
            }
            else
            {
                text.enabled = false;
            }

            // The icon changes only when the node names one; otherwise the previous sprite stays.
            if (node != null && !string.IsNullOrEmpty(node.icon))
            {
                icon.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(node.icon);
            }
        }

        public List<DialogueTransition> GetTransitions()
        {
            return currentTransitions;
        }

        /// <summary>
        /// Fills slots with plain translated phrases that have no transition, so a choice reports
        /// only the slot index. It also sets the NPC text and icon and shows the window.
        /// </summary>
        public void ShowAnswers(string iconPath, string txt, string[] phrases, Dictionary<string, string> parentContext)
        {
            currentTransitions = null;
            selectedIdx = 0;

            // Pre-highlights slot 0 for gamepad, although the Show call at the end resets the
            // highlight through SelectAnswer(0) either way.
            if (GameController.instance.inputService.IsGamepad())
            {
                answers.All(x => { x.SetSelected(false); return true; });
                answers[selectedIdx].SetSelected(true);
            }

            for (int i = 0; i < answers.Length; i++)
            {
                // Phrases beyond the slot count are not shown, and slots beyond the phrase count
                // are hidden. With 4 slots and 2 phrases, slots 0–1 show and 2–3 hide.
                if (phrases.Length > i)
                {
                    answers[i].gameObject.SetActive(true);
                    answers[i].text.text = T._(phrases[i], phrases[i]).TemplateTranslated(parentContext);
                    answers[i].target = null;
                }
                else
                {
                    answers[i].gameObject.SetActive(false);
                    answers[i].target = null;
                }
            }
            text.enabled = true;
            text.text = T._(txt).TemplateTranslated(parentContext);


            if (!string.IsNullOrEmpty(iconPath))
            {
                icon.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(iconPath);
            }
            // Show comes last so the input frame is pushed and the selection reset after the
            // content is in place.
            Show();
        }

        /// <summary>
        /// Binds each slot to a transition by index and hides the surplus slots. Transitions beyond
        /// the slot count get no slot.
        /// </summary>
        public void SetAnswers(List<DialogueTransition> transitions)
        {
            currentTransitions = transitions;
            selectedIdx = 0;
            if (GameController.instance.inputService.IsGamepad())
            {
                answers.All(x => { x.SetSelected(false); return true; });
                answers[selectedIdx].SetSelected(true);
            }


            for (int i = 0; i < answers.Length; i++)
            {
                if (transitions.Count > i)
                {
                    answers[i].gameObject.SetActive(true);
                    // The transition's text is passed as both arguments of the translation lookup.
                    answers[i].text.text = TranslationsDataBase.GetString(transitions[i].text, transitions[i].text);

                    answers[i].target = transitions[i];
                }
                else
                {
                    answers[i].gameObject.SetActive(false);
                    answers[i].target = null;
                }
            }
            // Resets the highlight to the first slot for every input mode, after the slots are
            // filled.
            SelectAnswer(0);
        }

    }
}
