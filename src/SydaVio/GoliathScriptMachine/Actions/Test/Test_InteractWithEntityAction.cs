/*
 * Finds the game entity for the "guid" value. It then pushes a PlayerActionInteract, from the
 * player's current character to that entity, onto the action machine of the character's
 * PlayerController.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Test 
{	
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.Extensions;
	using SydaVio.Main.Components.ControlSystem.ActionMachine.Actions;
	using UnityEngine;

	class Test_InteractWithEntityAction : ScriptNode
	{
		public override void Do()
		{
			string guid = this.GetValueMeta("guid") as string;
			GameEntity gameEntity = GameController.instance.streamController.GetObjectByGUID(guid).GetGameEntity();
			GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<SydaVio.Components.ControlSystem.PlayerController>().actionMachine.PushAction(new PlayerActionInteract(GameController.instance.playerEntity.GetCurrentCharacter(), gameEntity));
		}
	}
}
