/*
 * Looks up entities of the one "entity" type within "radius" of the player's position and passes
 * when more than "count" are found; "Not" set to "true" inverts the result.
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
	internal class HaveEntityAroundPlayerInRadiusCondition : ScriptNode
	{
		public override bool Check()
		{
			bool isHave = false;
			float radius = 0f;

			string type = GetValue("entity", "");
			string countStr = GetValue("count", "");
			// An empty count means 0, so one matching entity is enough; otherwise count must parse
			// as an integer.
			int count = string.IsNullOrEmpty(countStr) ? 0 : int.Parse(countStr);

			// A missing or non-numeric radius leaves radius at 0.
			float.TryParse(GetValue("radius", ""), out radius);

			var entities = RaycastHelper.GetEntitiesInRadiusByTypes(GameController.instance.playerEntity.transform.position, new string[] { type }, radius);

			// Strictly greater: count "2" needs at least three entities.
			isHave = entities.Length > count;

			if (GetValue("Not", "") == "true")
			{
				return !isHave;
			}
			else
			{
				return isHave;
			}

		}
	}
}
