/*
 * Runs the pack named by pack_id in the parent_context dictionary from meta, passing the current
 * Entity to the story runner.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Main.QuestSystem;
using SydaVio.Main.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions.Quest
{
internal class RunPackAction : ScriptNode {
	public override void Do()
	{
		var entity = GetMeta("Entity") as GameEntity;
		var context = GetMeta("parent_context") as System.Collections.Generic.Dictionary<string, string>;
		// The key is read directly, so parent_context must be present and must contain pack_id.
		GameController.Service<QuestStoryRunner>().RunPack(GameController.Service<QuestSystem.QuestStoryManager>().GetPack(context["pack_id"]), entity);
	}
}
}
