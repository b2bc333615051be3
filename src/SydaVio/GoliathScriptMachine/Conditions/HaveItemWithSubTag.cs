/*
 * Scans the "inventory" grid of the inventory service for an item whose SubTag equals the "subTag"
 * value, skipping null slots and stopping at the first match; "Not" set to "true" inverts the
 * result.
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
	internal class HaveItemWithSubTag : QuestPackNode
	{
		public override bool Check()
		{
			bool isHave = false;
			string itemName = GetValueMeta("subTag") as string;

			var items = GameController.Service<InventoryService>().grids["inventory"].GetItems();

			foreach (var item in items)
			{
				if (item != null)
				{
					// The comparison is exact and case-sensitive, unlike the upper-cased check in
					// CheckCurrentState.
					if (item.SubTag == itemName)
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
