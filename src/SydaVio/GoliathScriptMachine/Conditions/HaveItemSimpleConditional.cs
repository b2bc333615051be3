/*
 * Passes when the inventory service holds at least "count" of the item named by "item"; both
 * values go through QuestPackNode's GetValueMeta, so "&"-prefixed values resolve from the quest
 * pack.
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
	internal class HaveItemSimpleConditional : QuestPackNode
	{
		public override bool Check()
		{
			bool isHave = false;
			string itemName = GetValueMeta("item") as string;
			// count must be an integer string; e.g. count "3" with 5 held passes, with 2 held it
			// fails unless Not is set.
			int needCount = int.Parse(GetValueMeta("count") as string);

			isHave = GameController.Service<InventoryService>().GetItemCount(itemName) >= needCount;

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
