/*
 * Looks up the pack by "pack_id" and takes its owner id at index 0. It finds the streamed object
 * with that GUID and sends it "OnInteract", passing the player's current character as the
 * argument.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Quest 
{
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.QuestSystem;

	class AutoInteractPack : QuestPackNode
	{
		public override void Do()
		{
			string packId = this.GetStringFromContextRecursively("pack_id");
			QuestPack questPack = GameController.Service<QuestStoryManager>().GetPack(packId);
			string guid = questPack.GetOwnerId(0);
			GameController.instance.streamController.GetObjectByGUID(guid).SendMessage("OnInteract", GameController.instance.playerEntity.GetCurrentCharacter());
		}
	}
}
