/*
 * Loads every XML dialogue tree found under the dialogues data folder when the service is
 * constructed, and attaches compiled script machines to each tree's nodes and transitions. It then
 * runs one conversation at a time. Show pauses the game, locks the player and writes the speaking
 * entity and context into the tree's machines. A state machine then reports the current node and
 * its passable transitions to the UI through callbacks, and the UI reports the chosen answer back.
 * Procedural dialogues skip the tree and pass the chosen index to a one-shot callback. Closing
 * only raises a flag, which LateUpdate consumes to unpause and unlock the player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GoliathScriptMachine;
using SydaVio;
using SydaVio.Components.ControlSystem;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.UI.InGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Xml.Serialization;

namespace SydaVio.DialogueSystem
{
	public class DialoguesService : BaseService
	{
		/// <summary>
		/// Filled once in the constructor; lookups scan it in load order, so when two files share
		/// an id, the first one loaded wins.
		/// </summary>
		private readonly List<DialogueTree> dialogues = new List<DialogueTree>();
		private DialogueStateMachine stateMachine;
		public DialogueUISystem dialogueUiSystem;

		public GameEntity currentSpeaker;

		public delegate void ProceduralDialogueCallback(int id);
		/// <summary>
		/// Set by the procedural Show and cleared just before it is invoked, so each callback fires
		/// at most once.
		/// </summary>
		public ProceduralDialogueCallback OnProceduralAnswer;

		public bool enabled;

		/// <summary>
		/// Deferred close flag: Hide and a failed Show set it, LateUpdate consumes it, and both
		/// Show overloads clear it so a Show in the same frame as a Hide keeps the dialogue open.
		/// </summary>
		public bool needToDisable = false;

		public DialoguesService()
		{
			ProcessDirectory(PathUtils.GetPath("data/dialogues/"));
			stateMachine = new DialogueStateMachine();

			dialogueUiSystem = new DialogueUISystem();

			// Wiring loop: the state machine pushes node text and answers to the UI, and the UI
			// pushes a chosen transition back into the state machine or a chosen index to the
			// procedural callback.
			stateMachine.OnDialogueNodeChanged += OnDialogueNodeChanged;
			stateMachine.OnDialogueTransitionsChanged += OnDialogueTransitionsChanged;

			dialogueUiSystem.OnChooseAnswer += OnChooseAnswer;
			dialogueUiSystem.OnChooseAnswerId += OnChooseAnswerId;
		}

		public override bool NeedUpdate()
		{
			return true;
		}

		public override bool NeedLateUpdate()
		{
			return true;
		}

		// we need lateupdate because it deletes after execution pipeline in update
		public override void LateUpdate()
		{
			base.LateUpdate();

			// Runs after the frame's Update pass, so a dialogue closed from inside an answer's
			// action is torn down only once that pass is over.
			if(needToDisable)
			{
				enabled = false;
				needToDisable = false;
				GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().lockTime = .3f;
				GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().Lock = false;
				GameController.Pause(false);
			}
		}

		public override void Update()
		{
			if (enabled)
			{
				dialogueUiSystem.Update();
			}
		}

		private void ProcessDirectory(string targetDirectory)
		{
			// Process the list of files found in the directory.
			var fileEntries = Directory.GetFiles(targetDirectory);
			// Matches any name that contains ".xml" anywhere, not only names that end with it.
			foreach (string xmlFile in fileEntries.Where(fileName => fileName.Contains(".xml")))
				ProcessFile(xmlFile);

			// Recurse into subdirectories of this directory.
			var subdirectoryEntries = Directory.GetDirectories(targetDirectory);
			// Depth first: the files in a folder load before the files in its subfolders.
			foreach (string subdirectory in subdirectoryEntries)
				ProcessDirectory(subdirectory);
		}

		private void ProcessFile(string path)
		{
			try
			{
				using (var read = new StreamReader((path)))
				{
					XmlSerializer deserializer = new XmlSerializer(typeof(DialogueTree));
					// If deserialization throws, nothing is added; if LoadAllGDS throws, the tree
					// is already in the list and stays there with some machines missing.
					dialogues.Add((DialogueTree)deserializer.Deserialize(read));
					dialogues[dialogues.Count - 1].LoadAllGDS();

					read.Close();
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Dialogue broken: " + path);
				Debug.LogError("Dialogue broken: " + e);
			}
		}

		private void OnDialogueNodeChanged(DialogueNode node)
		{
			dialogueUiSystem.SetNpcText(node);
		}

		private void OnDialogueTransitionsChanged(List<DialogueTransition> transitions)
		{
			dialogueUiSystem.SetAnswers(transitions);
		}

		private void OnChooseAnswer(DialogueTransition transition)
		{
			stateMachine.SelectNextNode(transition);
		}

		private void OnChooseAnswerId(int id)
		{
			// Hide runs before the callback, so a callback that opens another dialogue clears
			// needToDisable again, and the slot is emptied first so that Show can install a new
			// callback.
			Hide();
			var callback = OnProceduralAnswer;
			OnProceduralAnswer = null;
			if (callback != null)
			{
				callback((id));
			}
		}

		// show procedural dialog
		public void Show(string icon, string text, string[] phrases, ProceduralDialogueCallback callback, Dictionary<string, string> parentContext)
		{
			GameController.Service<SpellSystemService>().StopAll();

			needToDisable = false;

			GameController
				.Pause(true);

			GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().Lock = true;
			// The rage bar is hidden for every class except Tank; Hide and the failure path below
			// show it again.
			if (GameController.instance.playerEntity.GetCurrentCharacter().characterClass != CharacterClass.Tank)
				GameController.Service<UIRageBar>().SetVisible(false);


			// BeginDialogue appends nodes, so an open dialogue must be ended first or its nodes
			// and transitions would mix with the new ones.
			if (enabled)
			{
				stateMachine.EndDialogue();
			}

			enabled = true;

			// The state machine is not started here; the phrases get null targets, so a choice
			// goes to OnChooseAnswerId and then to the callback.
			dialogueUiSystem.ShowAnswers(icon, text, phrases, parentContext);

			OnProceduralAnswer = callback;
		}

		// show dialog by name
		public void Show(string icon, string dialogueId, object entity = null, Dictionary<string, string> parentContext = null)
		{
			GameController.Service<SpellSystemService>().StopAll();

			needToDisable = false;
			
			GameController
				.Pause(true);

			GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().Lock = true;
			if (GameController.instance.playerEntity.GetCurrentCharacter().characterClass != CharacterClass.Tank)
				GameController.Service<UIRageBar>().SetVisible(false);

			if (enabled)
			{
				stateMachine.EndDialogue();
			}

			enabled = true;

			DialogueTree dialogue = GetDialogueTreeById(dialogueId);

			if (dialogue != null)
			{
				// The context and entity are written into the shared tree objects, so they stay
				// there until the next Show of the same tree overwrites them.
				for (int i = 0; dialogue.nodes != null && i < dialogue.nodes.Length; i++)
				{
					dialogue.nodes[i].globalContext = parentContext;
					if (dialogue.nodes[i].gdsMachine != null)
					{
						dialogue.nodes[i].gdsMachine.SetMeta("Entity", entity);
						dialogue.nodes[i].gdsMachine.SetMeta("parent_context", parentContext);
					}
				}

				for (int i = 0; dialogue.transitions != null && i < dialogue.transitions.Length; i++)
				{
					if (dialogue.transitions[i].actionMachine != null)
					{
						dialogue.transitions[i].actionMachine.SetMeta("Entity", entity);
						dialogue.transitions[i].actionMachine.SetMeta("parent_context", parentContext);
					}
					if (dialogue.transitions[i].conditionMachine != null)
					{
						dialogue.transitions[i].conditionMachine.SetMeta("Entity", entity);
						dialogue.transitions[i].conditionMachine.SetMeta("parent_context", parentContext);
					}
				}
			}

			// False when the tree is null, its start node is empty or not found, or a chain of
			// controlled nodes reaches no passable transition.
			if (stateMachine.BeginDialogue(dialogue))
			{
				// When the tree has its own icon, the state machine copies it into each node
				// lacking one, so the caller's icon is used only for trees without one.
				if (!string.IsNullOrEmpty(dialogue.icon))
				{
					dialogueUiSystem.Show();
				}
				else
				{
					dialogueUiSystem.Show(icon);
				}
			}
			else
			{
				Debug.LogError("Not Found dialogID:" + dialogueId);
				stateMachine.EndDialogue();
				if (GameController.instance.playerEntity.GetCurrentCharacter().characterClass != CharacterClass.Tank)
					GameController.Service<UIRageBar>().SetVisible(true);
				// Leaves the game paused until LateUpdate, as Hide does, but does not touch the
				// camera or the dialogue UI.
				needToDisable = true;
				enabled = false;
			}
		}

		public void SetCurrentSpeaker(GameEntity speaker)
		{
			currentSpeaker = speaker;
		}
		
		public void Hide()
		{
			// Does not clear enabled itself; the UI keeps updating until LateUpdate handles
			// needToDisable.
			GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().lockTime = .3f;
			needToDisable = true;

			dialogueUiSystem.Hide();
			stateMachine.EndDialogue();
			CameraEntity.current.ReturnAnimation();

			if (GameController.instance.playerEntity.GetCurrentCharacter().characterClass != CharacterClass.Tank)
				GameController.Service<UIRageBar>().SetVisible(true);
		}

		public DialogueTree GetDialogueTreeById(string dialogueId)
		{
			var list = dialogues.Where(item => item.dialogueId == dialogueId).ToList();
			return list.Count > 0 ? list[0] : null;
		}

		public List<DialogueTree> GetDialogueTreesByOwner(string owner)
		{
			// Returns an empty list, not null, when no tree has this owner.
			var list = dialogues.Where(item => item.owner == owner).ToList();
			return list;
		}

		public DialogueTree GetDialogueTreeByIdAndOwner(string owner, string id)
		{
			var list = dialogues.Where(item => item.dialogueId == id && item.owner == owner).ToList();
			return list.Count > 0 ? list[0] : null;
		}
	}

	/// <summary>
	/// Holds flat copies of one tree's nodes and transitions and resolves nodes by exact name
	/// comparison; currentNode is the node on screen.
	/// </summary>
	public class DialogueStateMachine
	{
		private readonly List<DialogueNode> allNodes = new List<DialogueNode>();
		private readonly List<DialogueTransition> allTransition = new List<DialogueTransition>();
		/// <summary>
		/// Replaced, not mutated, by each FindAvalibleTransistions; the same list object goes to
		/// the UI.
		/// </summary>
		private List<DialogueTransition> avalibleTransitions = new List<DialogueTransition>();
		private DialogueNode currentNode;
		public OnDialogueTransitionsChangedCallback OnDialogueTransitionsChanged;

		public delegate void OnDialogueNodeChangedCallback(DialogueNode node);

		public delegate void OnDialogueTransitionsChangedCallback(List<DialogueTransition> transitions);
		public OnDialogueNodeChangedCallback OnDialogueNodeChanged;

		public string defaultIcon;

		public bool BeginDialogue(DialogueTree dialogue)
		{
			if (dialogue == null)
			{
				Debug.LogError("dialogue null");
				return false;
			}

			// Appends rather than replaces, so callers must call EndDialogue before starting
			// another tree.
			if (dialogue.nodes != null) allNodes.AddRange(dialogue.nodes);
			if (dialogue.transitions != null) allTransition.AddRange(dialogue.transitions);

			defaultIcon = dialogue.icon;

			return NextNode(dialogue.startNode);
		}

		public void EndDialogue()
		{
			currentNode = null;
			allTransition.Clear();
			allNodes.Clear();
			avalibleTransitions.Clear();
		}

		private void FindAvalibleTransistions()
		{
			// Keeps the order of the tree's transitions array, which becomes the order of the
			// answer slots in the UI.
			avalibleTransitions = allTransition.Where(transition => transition.source == currentNode.name
				&& CheckConditions(transition.conditionMachine)).ToList();

			if (OnDialogueTransitionsChanged != null) OnDialogueTransitionsChanged(avalibleTransitions);
		}

		private bool CheckConditions(ScriptMachine conditions)
		{
			if (conditions == null)
				return true;

			var result = conditions.ExecuteResult();
			// Any non-zero result passes here, including negative ones, whereas controlled nodes
			// require a result greater than 0.
			return result != 0;
		}

		private bool NextNode(string nodeName)
		{
			if (string.IsNullOrEmpty(nodeName))
			{
				return false;
			}

			// With duplicate node names, the first node in the tree is used.
			var nodes = allNodes.Where(node => node.name == nodeName).ToList();

			if (nodes.Count > 0)
			{
				currentNode = nodes[0];

				// Controlled node: run its script, then follow the first transition in array order
				// whose condition is missing or above 0. For example, with "yes" (condition
				// returns 0) and "no" (no condition), "no" is taken and its target is resolved
				// recursively.
				if (currentNode.controled)
				{
					// this is used for exec action code
					if (currentNode.gdsMachine != null)
						currentNode.gdsMachine.Execute();

					for (int i = 0; i < allTransition.Count; i++)
					{
						if (allTransition[i].source == currentNode.name)
						{
							{
								var conditionResult = allTransition[i].conditionMachine == null ? 1 :
									allTransition[i].conditionMachine.ExecuteResult();
								if (conditionResult > 0)
								{
									if (allTransition[i].actionMachine != null)
									{
										allTransition[i].actionMachine.Execute();
									}

									return NextNode(allTransition[i].target);
								}
							}
						}
					}
				}
				else
				{
					// Answers are computed before the node event fires, so the UI receives the
					// answer list first and the node text second.
					FindAvalibleTransistions();
					if (OnDialogueNodeChanged != null)
					{
						// Writes the tree icon into the node itself, so it persists on that node
						// after the dialogue ends.
						if (string.IsNullOrEmpty(currentNode.icon)) currentNode.icon = defaultIcon;
						OnDialogueNodeChanged(currentNode);
					}
					return true;
				}

				// Reached only by a controlled node with no passing transition; currentNode stays
				// on that node.
				return false;
			}

			return false;
		}

		public void SelectNextNode(DialogueTransition transition)
		{
			// The action runs before the move, so it can change state that the target's conditions
			// read.
			if (transition.actionMachine != null)
			{
				transition.actionMachine.Execute();
			}

			// With an empty target or an unknown node, the current node and its answers stay
			// unchanged on screen.
			if (!string.IsNullOrEmpty(transition.target))
			{
				NextNode(transition.target);
			}
		}
	}


	/// <summary>
	/// condition and action hold script file paths; their machines stay null when the path is empty
	/// or the file is missing.
	/// </summary>
	[Serializable]
	public class DialogueTransition
	{
		// from node name
		[XmlAttribute("source")]
		public string source;

		// to node name
		[XmlAttribute("target")]
		public string target;

		// answer content
		[XmlAttribute("text")]
		public string text;

		// condition for use answer (need return bool)
		[XmlAttribute("condition")]
		public string condition;

		// action when user choose answer
		[XmlAttribute("action")]
		public string action;

		[XmlIgnore]
		public ScriptMachine actionMachine;

		[XmlIgnore]
		public ScriptMachine conditionMachine;
	}

	[Serializable]
	[XmlRoot("DialogueTree")]
	public class DialogueTree
	{
		// start node of dialog
		[XmlAttribute("startNode")]
		public string startNode;
		
		// ID for access this dialogue in game and parsing
		[XmlAttribute("id")]
		public string dialogueId;

		[XmlAttribute("owner")]
		public string owner;

		// icon  for dialog
		[XmlAttribute("icon")]
		public string icon;
		
		[XmlArray("Nodes")]
		[XmlArrayItem(typeof(DialogueNode))]
		public DialogueNode[] nodes;

		[XmlArray("Transitions")]
		[XmlArrayItem(typeof(DialogueTransition))]
		public DialogueTransition[] transitions;

		/// <summary>
		/// Builds machines only for paths whose files exist, passing each one a context taken from
		/// GlobalStorageService under the same path. A missing file leaves the machine null, so the
		/// condition counts as passing and the action is skipped.
		/// </summary>
		public void LoadAllGDS()
		{
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Length; i++)
				{
					if (!string.IsNullOrEmpty(nodes[i].gds))
					{
						if(File.Exists(PathUtils.GetPath(nodes[i].gds)))
						{
							nodes[i].gdsMachine = ScriptMachine.Deserialize(PathUtils.GetPath(nodes[i].gds));
							nodes[i].gdsMachine.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(nodes[i].gds));
						}
					}
				}

			}
			if (transitions != null)
			{
				for (int i = 0; i < transitions.Length; i++)
				{
					if (!string.IsNullOrEmpty(transitions[i].action))
					{
						if (File.Exists(PathUtils.GetPath(transitions[i].action)))
						{
							transitions[i].actionMachine =
								ScriptMachine.Deserialize(
									PathUtils.GetPath(transitions[i].action));
							transitions[i].actionMachine.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(transitions[i].action));
						}
					}
					if (!string.IsNullOrEmpty(transitions[i].condition))
					{
						if (File.Exists(PathUtils.GetPath(transitions[i].condition)))
						{
							transitions[i].conditionMachine =
								ScriptMachine.Deserialize(
									PathUtils.GetPath(transitions[i].condition));
							transitions[i].conditionMachine.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(transitions[i].condition));
						}
					}
				}
			}
		}
	}
}
