/*
 * Compares the player's current character class with CharacterClass.human in enum order, and
 * treats any later value as being in a mech; "Not" set to "true" inverts the result.
 */
using UnityEngine;
using GoliathScriptMachine;

using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Components.Character;
using SydaVio.Services;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services.Quest;
using SydaVio.QuestSystem;
using SydaVio.Extensions;
using SydaVio.Main.QuestSystem;
using SydaVio.Entities.Camera;
using SydaVio.Main.Services;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.GoliathScriptMachine.Conditions
{
	internal class IsPlayerInMech : QuestPackNode
	{
		public override bool Check()
		{
			bool isInMech = false;

			// This depends on the declaration order of CharacterClass, so reordering that enum
			// changes the result.
			isInMech = GameController.instance.playerEntity.GetCurrentCharacter().characterClass > CharacterClass.human;

			if (GetValue("Not", "") == "true")
			{
				return !isInMech;
			}
			else
			{
				return isInMech;
			}
		}
	}
}
