/*
 * Creates a two-step kill quest for the current pack: kill targetCount enemies of targetType, then
 * close the pack. Type and count come from the context chain, where RequestRandomKillQuestAction
 * stores them. Header, description and objectives come from this node. The sequence is registered
 * and its ids are put into the global context.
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
    internal class CreateRandomKillQuestAction : QuestPackNode
    {
        public override void Do()
        {
            string packId = GetStringFromContextRecursively("pack_id");
            string targetType = GetStringFromContextRecursively("targetType");
            string questHeader = GetValueMeta("q_header") as string;
            string questDescription = GetValueMeta("q_description") as string;
            string questObjective = GetValueMeta("q_objective") as string;
            string returnObjective = GetValueMeta("r_objective") as string;
            // targetCount is stored as a string and must parse as an integer.
            int targetCount = int.Parse(GetStringFromContextRecursively("targetCount"));
            QuestPack pack = GameController.Service<QuestStoryManager>().GetPack(packId);
            QuestSystem.QuestSystem sys = GameController.Service<QuestSystem.QuestSystem>();
            // The kill event is keyed on the target type, not on one spawned GUID as in the arena
            // quest.
            EventQuest killQuest = new EventQuest(sys, "ENEMY_KILLED", targetType, targetCount);
            killQuest.ToggleTracking(false);
            EventQuest returnQuest = new ClosePackQuest(sys, packId);
            SequenceQuest sequenceQuest = new SequenceQuest(sys, new EventQuest[]
            {
                killQuest,
                returnQuest
            });
            // Exp falls back to "0" when the pack has no "exp" value.
            sequenceQuest.SetExp(int.Parse(GetStringValueForPack("exp", "0")));
            sequenceQuest.SetAdditionalStringVariables(new Hashtable
            {
                {
                    "owner",
                    pack.ownerName
                }
            });
            // The sequence shows the header and description. Each step shows its own objective
            // with placeholder header and description keys. The owner name fills the variables of
            // the sequence and of the return step.
            sequenceQuest.SetDescription(questHeader, questDescription, questHeader);
            killQuest.SetDescription("NO_HEADER", "NO_DESCRIPTION", questObjective);
            returnQuest.SetDescription("NO_HEADER", "NO_DESCRIPTION", returnObjective);
            returnQuest.SetAdditionalStringVariables(new Hashtable
            {
                {
                    "owner",
                    pack.ownerName
                }
            });
            // The quest is registered only. FinishPackAction later reads quest_id to look it up.
            sys.RegisterQuest(sequenceQuest);
            parent_machine.globalContext["quest_id"] = sequenceQuest.GetId();
            parent_machine.globalContext["main_quest_id"] = killQuest.GetId();
            parent_machine.globalContext["return_quest_id"] = returnQuest.GetId();
        }
    }
}
