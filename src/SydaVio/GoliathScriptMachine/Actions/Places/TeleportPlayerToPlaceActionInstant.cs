/*
 * Does the same steps as the faded player teleport, but right away within this call: stop the
 * mover, force the Idle state, flush queued actions, then teleport onto the ground height.
 */
using GoliathScriptMachine;
using UnityEngine;
using Random = UnityEngine.Random;
using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Main.Services;
using SydaVio.Main.Interfaces;

namespace SydaVio.GoliathScriptMachine.Actions.Places
{
internal class TeleportPlayerToPlaceActionInstant : QuestPackNode {
	public override void Do()
	{		
		var place = GetValueMeta("place") as string;
		var v = GameController.Service<SydaVio.Services.WorldPlaceManager>().GetWorldPlace(place);
		// Unknown places return Vector2.zero and are skipped.
		if(v != Vector2.zero)
		{						
				GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<IMover>().Stop();			
				GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<Animator>().CrossFadeInFixedTime("Idle", 0.0f);  
				GameController.instance.playerEntity.GetCurrentCharacter().playerController.FlushActions();
				// v.y maps to world z, and the terrain height at (x, z) becomes the y coordinate
				// of the target.
				var h =  GameController.instance.worldFacade.GetHeight(v.x, v.y);
				GameController.instance.playerEntity.Teleport(new Vector3(v.x, h, v.y));			
		}
	}
}
}
