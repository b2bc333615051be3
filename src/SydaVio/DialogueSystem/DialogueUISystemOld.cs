/*
 * Drives a dialogue panel found by name in the scene: the "Says" text, the "Image" icon and the
 * "Answers" container, whose children become fixed answer slots. SetAnswers fills the slots from
 * transitions, and ShowAnswers fills them from plain phrases with null targets. Gamepad selection
 * wraps currentAnswerIndex within enabledCount, while the mouse selects by raycast. Choosing fires
 * OnChooseAnswer with the slot's transition, or OnChooseAnswerId with the slot index when the
 * target is null. Show and Hide toggle the CanvasGroup and add or remove the "dialogue" input
 * frame.
 */
using System;
using SydaVio.Core;
using SydaVio.Helpers;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GoliathScriptMachine;
using SydaVio;
using SydaVio.Components.ControlSystem;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Main.Services;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SydaVio.Services;
using SydaVio.UI.InGame;

namespace SydaVio.DialogueSystem
{
	public class DialogueUISystemOld
	{
		/// <summary>
		/// Parallel to gameObjectsAnswerText: index i in both refers to the same child slot, in
		/// child order.
		/// </summary>
		private readonly List<DialogueAnswer> answersTexts = new List<DialogueAnswer>();

		private readonly List<GameObject> gameObjectsAnswerText = new List<GameObject>();

		private readonly GameObject mainDialoguesGameObject;

		public const string input_layer = "dialogue";
		
		public OnChooseAnswerCallback OnChooseAnswer;

		private int currentAnswerIndex = -1;

		/// <summary>
		/// Number of filled slots; it bounds the wrap in SelectAnswer, and slots at or past it are
		/// never selected by the gamepad.
		/// </summary>
		private int enabledCount;

		private Image icon;

		public OnChooseAnswerIdCallback OnChooseAnswerId;

		private GameObject saysGameObject;

		private GameObject answersGameObject;

		private Text npcText;

		private List<DialogueTransition> currentTransitions;

		public DialogueUISystemOld()
		{
			mainDialoguesGameObject = GameObject.Find("Dialogues");
			saysGameObject = mainDialoguesGameObject.transform.Find("Says").gameObject;
			answersGameObject = mainDialoguesGameObject.transform.Find("Answers").gameObject;

			icon = mainDialoguesGameObject.transform.FindChild ("Image").GetComponent<Image>();

			for (int i = 0; i < answersGameObject.transform.childCount; i++)
			{
				var answer = answersGameObject.transform.GetChild(i).gameObject.AddComponent<DialogueAnswer>();
				answersTexts.Add(answer);
				gameObjectsAnswerText.Add(answersGameObject.transform.GetChild(i).gameObject);
			}

			npcText = saysGameObject.transform.Find("text").gameObject.GetComponent<Text>();
			// Every slot counts as enabled until the first fill; Hide makes the panel start
			// invisible.
			enabledCount = answersTexts.Count;
			Hide();
		}

		public void GetSlotIndexUnderCursor()
		{
			var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
			eventDataCurrentPosition.position = Input.mousePosition;
			var results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
			for (int i = 0; i < results.Count; i++)
			{
				// The first raycast hit that is a slot wins; the others are cleared only when that
				// slot was not already selected.
				int index = gameObjectsAnswerText.IndexOf(results[i].gameObject);
				if (index > -1)
				{
					if (!answersTexts[index].selected)
						foreach (var a in answersTexts)
						{
							a.SetSelected(false);
						}

					answersTexts[index].SetSelected(true);
					return;
				}
			}
		}

		public void Show(string iconPath = null)
		{
			GameController.instance.inputService.PushFrame(input_layer);

			var group = mainDialoguesGameObject.GetComponent<CanvasGroup>();

			if (!string.IsNullOrEmpty(iconPath))
			{
				icon.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(iconPath);
			}

			group.alpha = 1;
			group.blocksRaycasts = true;
			group.interactable = true;

			// On a gamepad the first slot is preselected, since there is no pointer hover.
			if (GameController.instance.inputService.IsGamepad())
			{
				foreach (var a in answersTexts)
				{
					a.SetSelected(false);
				}

				currentAnswerIndex = 0;
				answersTexts[currentAnswerIndex].SetSelected(true);
			}
		}

		public void Hide()
		{
			var group = mainDialoguesGameObject.GetComponent<CanvasGroup>();

			group.alpha = 0;
			group.blocksRaycasts = false;
			group.interactable = false;

			foreach (var a in answersTexts)
			{
				a.SetSelected(false);
			}
			
			GameController.instance.inputService.RemoveFrame(input_layer);
		}
		
		/// <summary>
		/// Coroutine that pops the top input frame after 0.1 seconds.
		/// </summary>
		public IEnumerator PopInputLayer()
		{
			yield return new WaitForSeconds(.1f);
			GameController.instance.inputService.PopFrame();
		}

		public void SelectAnswerUp()
		{
			currentAnswerIndex--;
			SelectAnswer();
		}

		public void SelectAnswerDawn()
		{
			currentAnswerIndex++;
			SelectAnswer();
		}

		private void SelectAnswer()
		{
			// Wrap example: with enabledCount 3, moving down from 2 gives 3, which becomes 0;
			// moving up from 0 gives -1, which becomes 2.
			if (currentAnswerIndex > enabledCount - 1)
			{
				currentAnswerIndex = 0;
			}
			else
			if (currentAnswerIndex < 0)
			{
				currentAnswerIndex = enabledCount - 1;
			}

			foreach (var a in answersTexts)
			{
				a.SetSelected(false);
			}

			answersTexts[currentAnswerIndex].SetSelected(true);
		}

		public void ChooseAnswer()
		{
			// A null target means a procedural phrase, so the slot index is reported instead of a
			// transition.
			if (answersTexts[currentAnswerIndex].target != null)
			{
				if (OnChooseAnswer != null) OnChooseAnswer(answersTexts[currentAnswerIndex].target);
			}
			else
			{
				OnChooseAnswerId((currentAnswerIndex));
			}
		}

		// handle when user manually click just for mouse input
		public void OnPointerDown(PointerEventData eventData, DialogueTransition dialogueTransition, DialogueAnswer answer)
		{
			if (dialogueTransition != null)
			{
				if (OnChooseAnswer != null) OnChooseAnswer(dialogueTransition);
			}
			else
			{
				OnChooseAnswerId(answersTexts.IndexOf(answer));
			}
		}

		// set dialogue node content
		public void SetDialogueReplica(DialogueNode node, List<DialogueTransition> transitions)
		{
			SetNpcText(node);
			SetAnswers(transitions);
		}

		public void SetNpcText(DialogueNode node)
		{
			if (node != null && !string.IsNullOrEmpty(node.content))
			{
				npcText.enabled = true;
				if (node.globalContext != null)
				{
					// Translates the content using the content itself as the fallback, then fills
					// template fields from the node's context.
					npcText.text = StringHelper.TemplateTranslated(TranslationsDataBase.GetString(node.content, node.content, true), new IDictionary[]
					{
						node.globalContext
					});
				}
				else
				{
					npcText.text = TranslationsDataBase.GetString(node.content, node.content, true);
				}
			}
			else
			{
				npcText.enabled = false;
			}

			// Without a node icon, the sprite from the previous node or from Show stays.
			if (node != null && !string.IsNullOrEmpty(node.icon))
			{
				icon.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(node.icon);
			}
		}

		// get current transitions
		public List<DialogueTransition> GetTransitions()
		{
			return currentTransitions;
		}

		public void ShowAnswers(string iconPath, string text, string[] phrases, Dictionary<string, string> parentContext)
		{
			// A null currentTransitions marks a procedural set of answers for GetTransitions.
			currentTransitions = null;

			currentAnswerIndex = 0;
			enabledCount = 0;

			if (GameController.instance.inputService.IsGamepad())
			{
				foreach (var a in answersTexts)
				{
					a.SetSelected(false);
				}

				answersTexts[currentAnswerIndex].SetSelected(true);
			}

			for (int i = 0; i < answersTexts.Count; i++)
			{
				// Phrases beyond the slot count are dropped; unused slots keep their old text but
				// get a null target and are not counted.
				if (phrases.Length > i)
				{
					answersTexts[i].text.text = StringHelper.TemplateTranslated(T._(phrases[i], phrases[i]), new IDictionary[] {parentContext});
					answersTexts[i].target = null;
					enabledCount++;
				}
				else
				{
					answersTexts[i].target = null;
				}
			}

			npcText.enabled = true;
			npcText.text = StringHelper.TemplateTranslated(T._(text), new IDictionary[]
			{
				parentContext
			});

			if (!string.IsNullOrEmpty(iconPath))
			{
				icon.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(iconPath);
			}

			Show();
		}

		// set current transitions
		public void SetAnswers(List<DialogueTransition> transitions)
		{
			currentTransitions = transitions;

			currentAnswerIndex = 0;
			enabledCount = 0;

			if (GameController.instance.inputService.IsGamepad())
			{
				foreach (var a in answersTexts)
				{
					a.SetSelected(false);
				}

				answersTexts[currentAnswerIndex].SetSelected(true);
			}

			for (int i = 0; i < answersTexts.Count; i++)
			{
				// Unused slots keep the previous text, but enabledCount keeps the gamepad off
				// them.
				if (transitions.Count > i)
				{
					answersTexts[i].text.text = TranslationsDataBase.GetString(transitions[i].text, transitions[i].text, true);
					answersTexts[i].target = transitions[i];
					enabledCount++;
				}
				else
				{
					answersTexts[i].target = null;
				}
			}
		}

		public delegate void OnChooseAnswerCallback(DialogueTransition transition);

		public delegate void OnChooseAnswerIdCallback(int id);
	}
}
