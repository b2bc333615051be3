/*
 * Opens the dialogue for the current entity. It gathers choices into parallel phrase, dialogue and
 * pack lists, in this order: running packs owned by the entity, packs it could start, then its
 * DialogueStack entries. With no choices it shows the go-away phrase. With one choice and
 * pack_autorun it opens that choice directly. Otherwise it shows a topic menu, and the chosen
 * index selects the matching entries.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.QuestSystem;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Main.QuestSystem;
using SydaVio.DialogueSystem;
using UnityEngine;
using Random = UnityEngine.Random;
using SydaVio.Components.GDS;

namespace SydaVio.GoliathScriptMachine.Actions.Quest
{
internal class RunQuestDialogueAction : ScriptNode {

    public override void Do()
    {
		// An Entity must be in meta, since its config supplies the icon and the phrases.
		var currentEntity = GetMeta("Entity") as GameEntity;

		var icon = currentEntity.config.GetString("dialogueIcon", "");


        // A running pack adds a choice only when its phrase for this owner is non-empty. Element 0
        // is the phrase and element 1 is the dialogue.
        var validPacks = GameController.Service<QuestStoryRunner>().GetRunningForEntity(currentEntity.GUID);
        var possiblePacks = GetPossibleQuestPacks();
        List<string> phrases = new List<string>();
        List<string> dialogues = new List<string>();
        List<QuestPack> packs = new List<QuestPack>();
        foreach (var item in validPacks) {
            var packPhrase = item.GetPhrase(item.GetOwnerId(currentEntity.GUID));
            if(!string.IsNullOrEmpty(packPhrase[0]))
            {
                phrases.Add(packPhrase[0]);
                dialogues.Add(packPhrase[1]);
                packs.Add(item);
            }
        }
        // Possible packs are added without any check on their phrase.
        foreach (var item in possiblePacks) {
            phrases.Add(item.GetValueFromPack("phrase"));
            dialogues.Add(item.GetValueFromPack("dialogue"));
            packs.Add(item);
        }

		var dialogueStack = currentEntity.GetComponent<DialogueStack>();
        // from dialogue stack
        if (dialogueStack != null)
        {
            // Stack entries pair a phrase with a dialogue and have no pack, so the null keeps the
            // three lists index-aligned.
            foreach (var item in dialogueStack.stack)
            {
                phrases.Add(item.Key);
                dialogues.Add(item.Value);
                packs.Add(null);
            }
		}


        // Each config phrase falls back to a built-in key when it is missing or empty.
        var goawayphrase = currentEntity.config.GetString("phrase_goaway", "");
        if (string.IsNullOrEmpty(goawayphrase))
            goawayphrase = "_DIALOGUE_GOAWAY_PHRASE_%";
        var answergoaway = currentEntity.config.GetString("phrase_goaway_answer", "");
        if (string.IsNullOrEmpty(answergoaway))
            answergoaway = "_DIALOGUE_GOAWAY_ANSWER_%";
        var topicstart = currentEntity.config.GetString("phrase_start", "");
        if (string.IsNullOrEmpty(topicstart))
            topicstart = "_DIALOGUE_START_PHRASE_%";

        if (phrases.Count == 0)
        {
            GameController.Service<DialoguesService>().Show(icon, goawayphrase, new string[] { answergoaway }, null, parent_machine.globalContext);
        }
        else
        {

            if (phrases.Count == 1 && currentEntity != null && currentEntity.config.GetBool("pack_autorun", false))
            {
				// pack_id is set before showing or running, so later nodes in that dialogue can
				// find the pack.
				if(packs[0] != null)
				{
					parent_machine.globalContext["pack_id"] = packs[0].id;
				}
				// A non-empty dialogue is shown. Otherwise the pack's execute runs directly, and a
				// stack entry with an empty dialogue does nothing.
				if(!string.IsNullOrEmpty(dialogues[0]))
				{
					GameController.Service<DialoguesService>().Show(icon, dialogues[0], currentEntity, parent_machine.globalContext);
				} else {
					if(packs[0] != null)
					{
						packs[0].RunExecute();
					}
				}
            }
            else
            {
                // The callback index is a position in phrases. It matches dialogues and packs
                // because all three lists were filled together.
                GameController.Service<DialoguesService>().Show(icon, topicstart, phrases.ToArray(), (int id) =>
                {
					if(packs[id] != null)
					{	
						parent_machine.globalContext["pack_id"] = packs[id].id;
					}
					if(!string.IsNullOrEmpty(dialogues[id]))
					{
						GameController.Service<DialoguesService>().Show(icon, dialogues[id], currentEntity, parent_machine.globalContext);
					} else {
						if(packs[id] != null) 
						{
							packs[id].RunExecute();
						}
					}
                }, parent_machine.globalContext);
            }
        }
    }

    /// <summary>
    /// Asks the story manager which packs the Entity in meta could start. These form the second
    /// source of choices.
    /// </summary>
    public List<QuestPack> GetPossibleQuestPacks()
    {
        var entity = GetMeta("Entity") as GameEntity;
        return GameController.Service<QuestStoryManager>().GetPossibleQuestPacks(entity);
    }
}
}
