/*
 * Closes the current pack. It sends a CLOSE_PACK_QUEST event, forces five quest updates, fails the
 * pack's quest if it is still running, and stops the pack in the story runner. When runNext is
 * "true", the pack's first owner then gets an interact message with the player.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Main.Interfaces;
using SydaVio.Main.QuestSystem;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions.Quest
{
internal class FinishPackAction : ScriptNode
{
	public override void Do()
    {
	   	bool moveStory = false;
	   	bool.TryParse(GetValueMeta("moveStory") as string, out moveStory);
	    var packId = GetStringFromContextRecursively("pack_id");
	    var packFilename = GameController.Service<QuestStoryManager>().GetPack(packId);
		// The first owner id is read before the pack is stopped, because runNext needs it
		// afterwards.
		var owner = packFilename.GetOwnerId(0);
		GameController.Service<QuestSystem.QuestSystem>().ProcessEvent(new QuestSystemEvent("CLOSE_PACK_QUEST", packId));
		// ForceUpdate runs five times in a row straight after the close event.
		for(var i =0; i<5; i++)
		{
			GameController.Service<QuestSystem.QuestSystem>().ForceUpdate();
		}
		var questId = GetStringFromContextRecursively("quest_id");
		if(!string.IsNullOrEmpty(questId))
		{
			var quest = GameController.Service<QuestSystem.QuestSystem>().GetQuestById(questId);
			if(quest != null)
			{
				// Only a quest still RUNNING after those updates is failed. Quests already
				// finished keep their status.
				if(quest.GetStatus() == eQuestStatus.RUNNING)
				{
					quest.Failure();
				}
			}
		}
    	GameController.Service<QuestStoryRunner>().StopPack(packId, moveStory);
	    // Only the exact string "true" triggers this. The owner must be found in the stream, and
	    // then it receives OnInteract with the current character.
	    if(GetValueMeta("runNext") as string == "true")
		{
			var Owner = GameController.instance.streamController.GetObjectByGUID(owner);
			if(Owner)
			{
				Owner.SendMessage("OnInteract", GameController.instance.playerEntity.GetCurrentCharacter());
			}
		}
	}
}
}
