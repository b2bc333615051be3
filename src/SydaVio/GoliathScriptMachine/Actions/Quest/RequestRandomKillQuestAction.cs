/*
 * Chooses a kill target from this node's target list through TargetListService and a random count.
 * Both are stored as strings in the global context.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Services;
using Random = UnityEngine.Random;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions.Quest
{
internal class RequestRandomKillQuestAction : QuestPackNode {
	public override void Do()
	{	   	
		var id = GetStringFromContextRecursively("pack_id");
		var targetList = GetValueMeta("targetList") as string;				
		var countMin = int.Parse(GetValueMeta("countMin") as string);
		var countMax = int.Parse(GetValueMeta("countMax") as string);
		// UnityEngine's int Range excludes its maximum, so the +1 makes countMax reachable. For
		// example, min 2 and max 4 give 2, 3 or 4.
		var count = UnityEngine.Random.Range(countMin, countMax + 1);		
		parent_machine.globalContext["targetType"] = GameController.Service<TargetListService>().GetRandomItemExistingInWorld(targetList);		
		parent_machine.globalContext["targetCount"] = count.ToString();			
		// targetType_numeric receives the count, not the type.
		parent_machine.globalContext["targetType_numeric"] = count.ToString();	
	}
}
}
