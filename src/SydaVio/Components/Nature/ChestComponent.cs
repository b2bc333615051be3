/*
 * Holds a 16-slot loot grid for a chest entity and opens it in the hero window's chest panel when
 * the player interacts with it. Awake locks the path around the chest, creates the grid and clears
 * it through OnReset. On load the saved grid is restored. Only on the first load is it also filled
 * from the configured loot set, the next item of a drop sequence and a forced item. The saved
 * isLoadedBefore flag stops later loads from adding loot again.
 */
using System.Collections;
using SydaVio.Components.GDS;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using SydaVio.Services;
using SydaVio.Services.DropSequence;
using SydaVio.UI.UISystem;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Component for chest 
    /// </summary>
    public class ChestComponent : BaseComponent, IInteractableComponents
    {
        /// <summary>
        /// Inventory grid
        /// </summary>
        InventoryGrid grid;

        /// <summary>
        /// Set when the chest menu has been opened
        /// </summary>
        bool checkMenu = false;

        /// <summary>
        /// Check loaded before
        /// </summary>
        bool isLoadedBefore = false;

        /// <summary>
        /// Awake chest, lock path by chest
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            // Locks the path around the chest with a radius argument of 1.
            transform.LockPathByRadius(true, 1.0f, 1.0f);
            // The grid must exist before the OnReset call below, which clears every slot.
            grid = new InventoryGrid(16, "chest");
            gameObject.AddComponent<RandomRotation>();

            OnReset();
        }

        /// <summary>
        /// Reset state when respawn occured
        /// </summary>
        public override void OnReset()
        {
            base.OnReset();
            // Empties every slot; OnReset does not touch isLoadedBefore.
            for (int i = 0; i < grid.Count; i++)
            {
                grid.SetItem(i, null);
            }
            checkMenu = false;
        }

        /// <summary>
        /// Load lootset by name
        /// </summary>
        /// <param name="setName">Name of set</param>
        private void LoadSet(string setName)
        {
            var lootsetsSection = GameController.instance.database.GetSection("lootsets", setName);
            
            // A missing or empty loot set adds nothing.
            if (lootsetsSection == null)
                return;

            if (lootsetsSection.IsEmpty())
                return;

            var min = lootsetsSection.GetInt("min", 1);
            var max = lootsetsSection.GetInt("max", 1);
            var set = lootsetsSection.GetStringArray("set");
            var set_chance = lootsetsSection.GetFloatArray("set_chance");

            // Integer Random.Range excludes its upper bound, so max + 1 makes the roll inclusive:
            // min 1 and max 3 give 1, 2 or 3 draws.
            var count = UnityEngine.Random.Range(min, max + 1);

            for (int i = 0; i < count; i++)
            {
                int selectedItem;
                // When chances are configured, each draw picks an index weighted by set_chance;
                // otherwise every entry of set is equally likely. Draws are independent, so the
                // same entry can come up more than once.
                if (set_chance != null && set_chance.Length > 0)
                {
                    selectedItem = RandomHelper.SelectIndexByPriorities(set_chance);
                }
                else
                {
                    selectedItem = UnityEngine.Random.Range(0, set.Length);
                }

                var itemString = set[selectedItem];
                // Empty entries give no items and act as a chance of nothing for that draw; one
                // entry string can expand into several items.
                if (!string.IsNullOrEmpty(itemString))
                {
                    var cachedItems = ParseHelper.ParseLootsetToItems(itemString);
                    foreach(var item in cachedItems)
                        grid.AddItem(item);
                }
            }
        }

        /// <summary>
        /// Load data from storage
        /// </summary>
        /// <param name="storage">Where load data</param>
        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            // The saved grid is restored first, and any first-load loot below is added on top of
            // it.
            var cachedData = storage.GetObject("grid") as Hashtable;
            if (cachedData != null)
            {
                grid.Load(cachedData);
            }

            // All three first-time additions below need this flag to be false, and it is set to
            // true at the end, so a saved chest never generates its loot again.
            isLoadedBefore = storage.GetBool("isLoadedBefore", false);

            if (!isLoadedBefore && !string.IsNullOrEmpty(Entity.config.GetString("setName", string.Empty)))
            {
                LoadSet(Entity.config.GetString("setName", string.Empty));
            }

            //Drop Sequence
            if (!string.IsNullOrEmpty(Entity.config.GetString("drop_sequence_set", string.Empty)) && !isLoadedBefore)
            {
                var seq_name = Entity.config.GetString("drop_sequence_set", string.Empty);
                // Asks the service for the next item of the named drop sequence; a null result
                // adds nothing.
                var seq_item = GameController.Service<DropSequenceService>().GetNextItem(seq_name);

                if (seq_item != null)
                {
                    grid.AddItem(seq_item);
                }
            }

            //Force Drop
            if (!string.IsNullOrEmpty(Entity.config.GetString("force_drop_item", string.Empty)) && !isLoadedBefore)
            {
                var drop_item_string = Entity.config.GetString("force_drop_item", string.Empty);
                var drop_item = new Item(drop_item_string, 1, null);
                grid.AddItem(drop_item);
            }

            isLoadedBefore = true;

        }

        /// <summary>
        /// Save data to storage
        /// </summary>
        /// <param name="storage">Where to save data</param>
        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            // A fresh hashtable is filled on each save and stored under the same key that OnLoad
            // reads.
            var cachedData = new Hashtable();
            grid.Save(cachedData);
            
            storage.SetObject("grid", cachedData);
            storage.SetBool("isLoadedBefore", isLoadedBefore);
        }

        /// <summary>
        /// Interact with chest, open chest menu
        /// </summary>
        /// <param name="sourceEntity">Source entity, who interacted in this chest</param>
        /// <param name="interactCount">Interact count</param>
        public void Interact(GameEntity sourceEntity, int interactCount)
        {
			// Opens the inventory window and points its chest panel at this chest's grid, with the
			// chest icon and localized title keys. It then sets the move header and calls
			// CloseByDistance on the hero window.
			GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetActive(true);
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIChestControl>().Setup(
				grid, GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/chests/chest.png"), "_MENU_CHEST");
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIChestControl>().move_menu_header = "_MENU_MOVE_TO_CHEST";
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().CloseByDistance();

            checkMenu = true;
        }

        /// <summary>
        /// Can interact with chest
        /// </summary>
        public bool NeedInteract()
        {
            // Always true, so InteractReceiverComponent treats a chest as interactable and
            // forwards every interaction to it.
            return true;
        }
    }
}
