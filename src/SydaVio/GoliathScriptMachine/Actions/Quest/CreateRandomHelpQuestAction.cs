/*
 * Spawns a GnarkAxeEntity at the player's home position with the random help pack's behaviour file
 * and control script. It then registers a FIND_ENTITY quest event bound to that entity's fresh
 * GUID and described by this node's quest texts.
 */
using System.Collections;
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.DialogueSystem;
using SydaVio.Entities.Enemies;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using Random = UnityEngine.Random;

namespace SydaVio.GoliathScriptMachine.Actions.Quest {
    internal class CreateRandomHelpQuestAction : ScriptNode
    {
		public override void Do()
		{			
			var stub = "GnarkAxeEntity";
			var guid = System.Guid.NewGuid().ToString();
			// The entity does not respawn, and it is created with the same GUID the quest event
			// waits for, so only that specific entity satisfies it.
			var stubObject = EntityFactory.CreateInWorld(stub, GameController.instance.playerEntity.homePosition, new Hashtable{
				{"behaviourPath", "data/config/qpacks/random_help_quest_simple/behaviours/helpme.xml"},
				{"isRespawnable", false},
				{"controlScript", "data/config/qpacks/random_help_quest_simple/gds/target.gds"}
			}, true, guid);
			var id = GetStringFromContextRecursively("pack_id");
			var questHeader = GetValueMeta("q_header") as string;
		    var questDescription = GetValueMeta("q_description") as string;
		    var questObjective = GetValueMeta("q_objective") as string;
		    var returnObjective = GetValueMeta("r_objective") as string;
			var manager = GameController.Service<QuestSystem.QuestSystem>();	
			// A single FIND_ENTITY event with count 1 is registered on its own, with no sequence,
			// no close step and no context ids.
			var findEntityEvent =  new EventQuest(manager, "FIND_ENTITY", guid, 1);			
			findEntityEvent.SetDescription(questHeader, questDescription, questObjective);
			manager.RegisterQuest(findEntityEvent);					
		}
    }
}
