/*
 * Calls FlushActions on the PlayerController of the player's current character. It expects that
 * character to exist and to carry that component.
 */
using UnityEngine;
using GoliathScriptMachine;
using SydaVio;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Components.Character;
using SydaVio.Entities.Enemies;
using SydaVio.Components.ControlSystem;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class ResetPlayerMachineAction : ScriptNode
	{
		public override void Do()
		{
			GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().FlushActions();
		}
	}
}
