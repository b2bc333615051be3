/*
 * Creates a two-step quest for the current pack: collect targetCount items of targetType, then
 * close the pack. Type, count and name come from the context chain, where
 * RequestRandomGetItemQuestAction writes them. The quest texts come from this node, and the
 * resulting ids are stored in the global context.
 */
using System.Collections;
using GoliathScriptMachine;
using SydaVio.Core;
using Random = UnityEngine.Random;
using SydaVio.QuestSystem;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Extensions;
using SydaVio.QuestSystem.Quests;

namespace SydaVio.GoliathScriptMachine.Actions.Quest {
    internal class CreateRandomGetItemQuestAction : QuestPackNode
    {
		public override void Do()
		{			
			var id = GetStringFromContextRecursively("pack_id");
			var targetType = GetStringFromContextRecursively("targetType");
			var questHeader = GetValueMeta("q_header") as string;
		    var questDescription = GetValueMeta("q_description") as string;
		    var questObjective = GetValueMeta("q_objective") as string;
		    var returnObjective = GetValueMeta("r_objective") as string;
			// targetCount is kept as a string and must parse as an integer.
			var targetCount = int.Parse(GetStringFromContextRecursively("targetCount"));			
			var pack = GameController.Service<QuestStoryManager>().GetPack(id);
			var manager = GameController.Service<QuestSystem.QuestSystem>();	
			var getItemQuestEvent =  new GetItemQuest(manager, targetType, targetCount);
			// Tracking is switched off for the item step itself.
			getItemQuestEvent.ToggleTracking(false);
            var returnQuest = new ClosePackQuest(manager, id);            
			var sequence = new SequenceQuest(manager, new EventQuest[] { getItemQuestEvent, returnQuest});
            sequence.SetExp(int.Parse(GetStringValueForPack("exp", "0")));
            sequence.SetAdditionalStringVariables(new Hashtable{{"owner", pack.ownerName}});
            // The sequence uses the header again as its objective text, while each step carries
            // its own objective.
            sequence.SetDescription(questHeader, questDescription, questHeader);
            getItemQuestEvent.SetDescription("NO_HEADER", "NO_DESCRIPTION", questObjective);
            // itemName is filled from targetName in the context for the item objective's text.
            getItemQuestEvent.SetAdditionalStringVariables(new Hashtable{{"itemName", GetStringFromContextRecursively("targetName")}});
            returnQuest.SetDescription("NO_HEADER", "NO_DESCRIPTION", returnObjective);
            returnQuest.SetAdditionalStringVariables(new Hashtable{{"owner", pack.ownerName}});
			int time = 0;
			// A numeric pack "time" value sets a timeout on the whole sequence. A missing or
			// non-numeric value skips SetTimeout.
			var _timeout = pack.GetValueFromPack("time");
			if(int.TryParse(_timeout, out time))
			{
				sequence.SetTimeout(time);
			}
			// The sequence is tagged random_main_quest and registered, but not tracked here.
			sequence.SetTag("random_main_quest");
			manager.RegisterQuest(sequence);
			parent_machine.globalContext["quest_id"] = sequence.GetId();
			parent_machine.globalContext["main_quest_id"] = getItemQuestEvent.GetId();
			parent_machine.globalContext["return_quest_id"] = returnQuest.GetId();
		}
    }
}
