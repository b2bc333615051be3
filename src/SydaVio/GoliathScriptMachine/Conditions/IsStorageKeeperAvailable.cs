/*
 * Checks whether the storage grid keyed by "guid" has something to give out. A flag in the global
 * storage under guid + "_reload" is read first. Only when that flag is "true" is the grid scanned
 * for a slot with a name and a positive count. "Not" inverts the result.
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
	internal class IsStorageKeeperAvailable : QuestPackNode
	{
		public override bool Check()
		{
			bool isHave = false;
			string guid = GetValueMeta("guid") as string;

			// сначала проверяем метку состояния зоны, а затем точно узнаем по гриду
			var stateReload = GameController.Service<GlobalStorageService>().GetKey(guid + "_reload") as string;

			// Any value other than "true", including a missing key, counts as available without
			// reading the grid.
			if (stateReload != "true")
			{
				isHave = true;
			}
			else
			{
				var grid = GameController.Service<GridServiceManager>().GetGrid(guid);

				var items = grid.GetItems();

				foreach (var item in items)
				{
					if (item != null && item.Count > 0 && !string.IsNullOrEmpty(item.Name))
					{
						isHave = true;
						break;
					}
				}
			}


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
