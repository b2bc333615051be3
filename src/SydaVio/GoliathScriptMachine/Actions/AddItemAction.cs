/*
 * Adds "count" items of the "item" key to the inventory. The call is skipped when the key is empty
 * or the count is zero or less.
 */
using SydaVio;
using SydaVio.Profile;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class AddItemAction : QuestPackNode
	{
		public override void Do()
		{
			string keys = GetValueMeta("item") as string;
			// A missing or non-numeric count makes int.Parse throw before the guard below is
			// reached.
			int values = int.Parse(GetValueMeta("count") as string);
			if(!string.IsNullOrEmpty(keys) && values > 0)
			{
				Core.GameController.Service<SydaVio.Extensions.Components.Inventory.InventoryService>().AddItem(keys, values);
			}
		}
	}
}
