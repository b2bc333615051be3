using System.Collections;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Entities.Drop
{
    // Loot lying in the world: an item stack that goes to the inventory when it is taken.
    public class Droppable : GameEntity
    {
        public string item;

        public int count;

        public Hashtable data;

        public virtual void OnTake(GameEntity taker)
        {
            if (!string.IsNullOrEmpty(item) && count > 0)
            {
                GameController.Service<InventoryService>().AddItem(item, count, data);
            }
            item = null;
            count = 0;
            EntityFactory.Destroy(this);
        }

        public override void Save(SpaceStorage storage)
        {
            base.Save(storage);
            storage.SetString("item", item);
            storage.SetInt("count", count);
            storage.SetObject("data", data);
        }

        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);
            item = storage.GetString("item", null);
            count = storage.GetInt("count", 0);
            data = storage.GetObject("data") as Hashtable;
        }
    }
}
