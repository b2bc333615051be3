/*
 * Finds the current pack by pack_id from the context chain and runs on it the event named by this
 * node's "event" value.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions.Quest
{
internal class PackSendEventAction : ScriptNode {
	public override void Do()
	{	   	
		var packId = GetStringFromContextRecursively("pack_id");
    var packFilename = GameController.Service<QuestStoryManager>().GetPack(packId);
		packFilename.RunEvent(GetValueMeta("event") as string);				
	}
}
}
