/*
 * Keeps a 20-slot inventory grid for a corpse, saves it to storage under "grid", restores it on
 * load, and scatters its contents into the world when the corpse is dropped. OnLoad creates the
 * grid, so OnSave and OnDropCorpse rely on OnLoad having run first.
 */
using System.Collections;
using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.Entities.Drop;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Components.Nature
{

    public class CorpseComponent : BaseComponent
    {

        public InventoryGrid corpseGrid;
        public override void Awake()
        {
            base.Awake();

        }

        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);

            Hashtable hashtableGrid = new Hashtable();

            corpseGrid.Save(hashtableGrid);
            storage.SetObject("grid", hashtableGrid);

        }
        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);

            // A new grid is built on every load, and saved items are loaded into it only when a
            // "grid" object exists, so a first load leaves it empty.
            corpseGrid = new InventoryGrid(20, "corpse");
            if (storage.GetObject("grid") != null)
            {
                corpseGrid.Load(storage.GetObject("grid") as Hashtable);
            }
        }

        public void OnDropCorpse()
        {
            // Marks the entity for removal once invisible, shows the corpse text over the player
            // for 3 seconds, then drops each non-empty, named stack at the corpse position.
            Entity.config.Set("removeIfInvisible", "true");
            GameController.Service<TextOverCharacterService>().Show(GameController.instance.playerEntity, T._("_CORPSE_TEXT_%"), 3f);
            foreach (var item in corpseGrid.GetItems())
            {
                if (item != null && item.Count > 0 && item.Name != null)
                {
                    GameController.Service<DropManager>().DropItem(item.Name, item.Count, item.data, transform.position, Entity, Vector3.zero,null);
                }
            }
        }
    }
}
