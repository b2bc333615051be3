/*
 * Script node that removes one unit of the first inventory item whose SubTag equals "subTag".
 */
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class RemoveItemWithSubTag : QuestPackNode
    {
        public override void Do()
        {
            string subTag = this.GetValueMeta("subTag") as string;
            
            var items = GameController.Service<InventoryService>().grids["inventory"].GetItems();
            foreach(var item in items)
            {
                if(item!=null)
                {
                    if(item.SubTag == subTag)
                    {
                        GameController.Service<InventoryService>().RemoveItems(item.Name, 1);
                        // Removal is by item name, and the loop stops after the first match, so at
                        // most one unit is removed.
                        break;
                    }                
                }
            }
        }
    }
}
