/*
 * Moves the entity with the given guid to a named world place through the stream controller. It
 * then resets the quest tracking cache when that service exists.
 */
using GoliathScriptMachine;
using UnityEngine;
using Random = UnityEngine.Random;
using SydaVio.Core;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions.Places
{
internal class TeleportGuidToPlaceAction : QuestPackNode {
	public override void Do()
	{		
		var place = GetValueMeta("place") as string;
		var guid = GetValueMeta("guid") as string;
		var v = GameController.Service<SydaVio.Services.WorldPlaceManager>().GetWorldPlace(place);
		// Vector2.zero from GetWorldPlace counts as an unknown place, so a place at the exact
		// origin is never used.
		if(v != Vector2.zero)
		{			
				GameController.instance.streamController.TeleportOnPlace(guid, place);
			if(GameController.Service<QuestTracking>() != null)
			{
				GameController.Service<QuestTracking>().ResetCache();
			}
		}
	}
}
}
