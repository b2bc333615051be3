/*
 * Builds the pack path from packName, so "foo" gives data/config/qpacks/foo/pack.xml, and runs it
 * for the current Entity through QuestStoryRunner.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Main.QuestSystem;
using SydaVio.Main.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions.Quest
{
internal class RunSinglePackAction : ScriptNode {
	public override void Do()
	{
		var entity = GetMeta("Entity") as GameEntity;
		var packName = GetValueMeta("packName") as string;
		var path = string.Format("data/config/qpacks/{0}/pack.xml", packName);		
		GameController.Service<QuestStoryRunner>().RunSinglePack(path, entity);
	}
}
}
