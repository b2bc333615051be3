/*
 * Copies this node's phrase and dialogue values into the __result_phrase and __result_dialogue
 * meta entries.
 */
using SydaVio.QuestSystem;
using Random = UnityEngine.Random;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Actions.Quest
{
internal class ReturnPhraseAction : QuestPackNode {
	public override void Do()
	{		
		SetMeta("__result_phrase", GetValueMeta("phrase") as string);
		SetMeta("__result_dialogue", GetValueMeta("dialogue") as string);
	}
}
}
