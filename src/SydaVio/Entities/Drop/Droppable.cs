using System.Collections;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Interfaces;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Entities.Drop
{
    // Loot lying in the world: an item stack that goes to the inventory when it is taken (the player's interact key
    // finds it as takeable and labels it with the item's name).
    public class Droppable : GameEntity, IInteractable, ITakeable
    {
        public string item;

        public int count;

        public Hashtable data;

        public bool IsTakeable()
        {
            // A zero count makes the stack neither takeable nor interactable.
            return isEnabled && count > 0;
        }

        public bool IsInteractable()
        {
            return IsTakeable();
        }

        public string GetInteractLabel()
        {
            // Falls back to the raw item id when the table has no "name" for it.
            return ConfigDatabase.instance.GetTable("items").GetString(item, "name", item);
        }

        public virtual void OnTake(GameEntity taker)
        {
            if (!string.IsNullOrEmpty(item) && count > 0)
            {
                GameController.Service<InventoryService>().AddItem(item, count, data);
            }
            // Cleared before destruction, so a repeated take before removal adds nothing more.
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
            // Missing keys load as no item and a count of 0, which leaves the drop untakeable.
            item = storage.GetString("item", null);
            count = storage.GetInt("count", 0);
            data = storage.GetObject("data") as Hashtable;
        }
    }
}
