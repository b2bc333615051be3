/*
 * Adds the node's "guid" meta value as an owner id of the quest pack whose id is read through
 * GetStringFromContextRecursively under "pack_id".
 */
namespace SydaVio.GoliathScriptMachine.Actions.Quest 
{
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.QuestSystem;

	class AddQuestPackOwner : QuestPackNode
	{
		public override void Do()
		{
			string guid = this.GetValueMeta("guid") as string;
			string packId = this.GetStringFromContextRecursively("pack_id");

			QuestPack questPack = GameController.Service<QuestStoryManager>().GetPack(packId);
			questPack.AddOwnerId(guid);
		}
	}
}
