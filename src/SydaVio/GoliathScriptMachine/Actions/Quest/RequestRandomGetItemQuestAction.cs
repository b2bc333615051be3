/*
 * Picks a random item request from the pack's request_targets. It stores the item type, its text
 * name and the count in the global context, where the get-item quest node reads them.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using Random = UnityEngine.Random;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions.Quest
{
internal class RequestRandomGetItemQuestAction : QuestPackNode {
	public override void Do()
	{	   	
		var id = GetStringFromContextRecursively("pack_id");
		var pack = GameController.Service<QuestStoryManager>().GetPack(id);
		var requestTargets = pack.GetValueFromPack("request_targets");
		// Entries are type:count pairs split on ';'. For example, "A:3;B:1" picks one entry, and
		// "B:1" stores type B and count "1". Empty entries are kept by this split, and every entry
		// needs an integer count.
		var targetsList = requestTargets.Split(new []{';'});
		var target = targetsList[Random.Range(0,targetsList.Length)];
		var targetSplit = target.Split(new []{':'});
		var targetType = targetSplit[0];
		var targetCount = int.Parse(targetSplit[1]);		
		
		// A one-count Item is built only to read its text name.
		parent_machine.globalContext["targetName"] = new Item(targetType, 1, null).GetTextName();
		parent_machine.globalContext["targetType"] = targetType;
		parent_machine.globalContext["targetCount"] = targetCount.ToString();			
	}
}
}
