/*
 * Removes the entity GUID given by this node's "guid" value from the owners of the pack found
 * through pack_id.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions.Quest
{
internal class RemoveQuestPackOwner : QuestPackNode {
	public override void Do()
	{	   	
		var guid = GetValueMeta("guid") as string;
    var packId = GetStringFromContextRecursively("pack_id");
    var packFilename = GameController.Service<QuestStoryManager>().GetPack(packId);
    packFilename.RemoveOwnerId(guid);
	}
}
}
