/*
 * Builds an arena quest from the current pack's "spawn" setting. It picks one random spawn group,
 * creates each listed enemy at a random spawn place, and makes a hidden kill event tied to each
 * enemy's GUID. The kill events run in parallel next to a return objective, and a pack-closing
 * step follows in a sequence that is registered and tracked. The spawned GUIDs and the new quest
 * ids go into the machine's global context for later nodes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using GoliathScriptMachine;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services;
using SydaVio.Components.GDS;
using SydaVio.Components.Character;

namespace SydaVio.GoliathScriptMachine.Actions.Quest 
{
	internal class CreateRandomArenaQuestAction : QuestPackNode 
	{
		public override void Do()
		{			
			// pack_id is found through the context chain. The pack supplies the spawn lists, spawn
			// places and quest texts.
			var id = GetStringFromContextRecursively("pack_id");
			var pack = GameController.Service<QuestStoryManager>().GetPack(id);
			var manager = GameController.Service<QuestSystem.QuestSystem>();	
			
			var spawnString = pack.GetValueFromPack("spawn");
						
			// Groups are split on ';'. For example, "A:2:0;B:1:1" gives two groups, and the int
			// overload of Random.Range excludes its upper bound, so index 0 or 1 is chosen. The
			// setting must hold at least one group.
			var spawnList = spawnString.Split(new []{";"}, System.StringSplitOptions.RemoveEmptyEntries);
			var spawn = spawnList[Random.Range(0, spawnList.Length)];
													
			    // Inside a group, entries are split on ',' and each entry is
			    // type:count:levelOffset. For example, "A:2:-1,B:1:0" spawns two A at player level
			    // minus 1 and one B at player level.
			    var Q = spawn.Split(new []{","}, System.StringSplitOptions.RemoveEmptyEntries);
			    List<EventQuest> events = new List<EventQuest>();
                List<string> entities = new List<string>();
                foreach (string current in Q)
                {
                    string[] parts = current.Split(new char[]
                    {
                        ':'
                    });
                    string entityType = parts[0];
                    // Each entry needs all three fields, and count and offset must be integer text
                    // for int.Parse.
                    int count = int.Parse(parts[1]);
                    int levelOffset = int.Parse(parts[2]);
                    for (int i = 0; i < count; i++)
                    {
                        // Each enemy gets its own fresh GUID, so its kill event points at exactly
                        // that entity.
                        string guid = System.Guid.NewGuid().ToString();
                        // A new random place is drawn for every enemy from the pack's spawn_place
                        // set, so enemies of one group can end up apart.
                        Vector2 randomWorldPlace = GameController.Service<WorldPlaceManager>().GetRandomWorldPlace(pack.GetValueFromPack("spawn_place"));
                        // Spawned enemies do not respawn. Their level is the player's level plus
                        // the offset, and their lootset is "empty".
                        Hashtable additionalData = new Hashtable
                        {
                        {
                            "isRespawnable",
                            false
                        },
                        {
                            "internal_level",
                            GameController.instance.playerEntity.levelManager.GetLevel() + levelOffset
                        },
                        {
                            "lootset",
                            "empty"
                        }
                    };
                        // The 2D place becomes x and z, and y is given as 0.
                        Vector3 position = new Vector3(randomWorldPlace.x, 0f, randomWorldPlace.y);
                        BaseEntity baseEntity = EntityFactory.CreateInWorld(entityType, position, additionalData, true, guid);
                        entities.Add(guid);
                        // One ENEMY_KILLED event with count 1 for this guid. It is hidden so only
                        // the summary objective shows. It is added whether or not creation
                        // returned an entity.
                        EventQuest eventQuest = new EventQuest(manager, "ENEMY_KILLED", guid, 1);
                        eventQuest.SetVisible(false);
                        events.Add(eventQuest);
                        // Only EnemyEntity results with a RelationshipComponent get the "enemy"
                        // tag toward "Player".
                        if (baseEntity != null && baseEntity is EnemyEntity)
                        {
                            RelationshipComponent component = baseEntity.GetComponent<RelationshipComponent>();
                            if (component != null)
                            {
								component.AddTagType("enemy", "Player");                                
                            }
                        }
                    }
                }
			// The comma-joined GUIDs go under a key that ends with the pack id, so each pack keeps
			// its own list.
			parent_machine.globalContext.Add("arena_quest_guids"+id, string.Join(",", entities.ToArray()));
			
            // All hidden kill events sit in one ParallelQuest that is marked important.
            var parallelEvents = new ParallelQuest(manager, events.ToArray());
            parallelEvents.SetImportant(true);                           
 			// This NONE/NONE event carries the visible quest_objective text and sits beside the
 			// kill group inside mainQuest.
 			var returnEvent = new EventQuest(manager, "NONE", "NONE", 1);
            returnEvent.SetDescription("NO_HEADER", "NO_DESCRIPTION", pack.GetValueFromPack("quest_objective"));
            var returnQuest = new ParallelQuest(manager, new IQuestInterface[]{ returnEvent});
            var mainQuest = new ParallelQuest(manager, new IQuestInterface[]{ parallelEvents, returnQuest});
            mainQuest.SetTag("main");
            mainQuest.SetDescription("NO_HEADER", "NO_DESCRIPTION", pack.GetValueFromPack("quest_objective"));
            // The sequence runs mainQuest first, then the ClosePackQuest for this pack id. Exp
            // comes from the pack's "exp" value, which defaults to "0".
            var returnPackQuest = new ClosePackQuest(manager, id);
            var sequence = new SequenceQuest(manager, new IQuestInterface[] { mainQuest, returnPackQuest});
            sequence.SetExp(int.Parse(GetStringValueForPack("exp", "0")));
            sequence.SetAdditionalStringVariables(new Hashtable{{"owner", pack.ownerName}});
            sequence.SetDescription(pack.GetValueFromPack("quest_header"), pack.GetValueFromPack("quest_description"), pack.GetValueFromPack("quest_objective"));
            returnPackQuest.SetAdditionalStringVariables(new Hashtable{{"owner", pack.ownerName}});
            // The sequence is registered and then tracked. The context ids let later nodes find
            // the sequence, its main step and its close step.
            manager.RegisterQuest(sequence);
			manager.TrackQuest(sequence);
			parent_machine.globalContext["quest_id"] = sequence.GetId();
			parent_machine.globalContext["main_quest_id"] = mainQuest.GetId();
			parent_machine.globalContext["return_quest_id"] = returnPackQuest.GetId();
		}
	}
}
