/*
 * Keeps one CraftDatabase per building, keyed by building name; Init loads five fixed buildings,
 * and Load adds or replaces databases from saved data. Calls given an empty building name use the
 * first database that holds a recipe with that result name. Craft checks visibility and possible
 * count, removes the ingredients from the inventory, and then sends the result by its tag to the
 * player's hand instruments, a new player slot, or the inventory. It then reports the craft to the
 * quest system and to global events. Saving stores, per building, the result names of visible
 * recipes, which Load unlocks again.
 */
using System.Collections;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.Helpers;
using SydaVio.QuestSystem;
using UnityEngine;

namespace SydaVio.Services.Craft
{
    public class CraftService : BaseService
    {
        public const string EVENT_RECIPE_UNLOCKED = "EVENT_RECIPE_UNLOCKED";

        public delegate void RecipeUnlockedDelegate(string building, CraftRecipe recipe);
        public event RecipeUnlockedDelegate OnRecipeUnlocked;

        /// <summary>
        /// Keys are building names. LoadDatabase uses Dictionary.Add, so loading the same building
        /// twice throws.
        /// </summary>
        private readonly Dictionary<string, CraftDatabase> craftDatabases;

        public CraftService()
        {
            craftDatabases = new Dictionary<string, CraftDatabase>();
        }

        public override void OnServiceStart()
        {
            SydaVio.Main.Helpers.MegaConsole.AddFunc("Recipes", MegaConsole, null);
        }

        /// <summary>
        /// Databases are searched in dictionary enumeration order and the first hit wins, so a
        /// result name shared by two buildings resolves to whichever is enumerated first.
        /// </summary>
        public CraftRecipe FindRecipe(string result)
        {
            foreach (KeyValuePair<string, CraftDatabase> pair in craftDatabases)
            {
                CraftRecipe recipe = pair.Value.FindRecipe(result);
                if (recipe != null)
                {
                    return recipe;
                }
            }
            return null;
        }

        public override void Init()
        {
            LoadDatabase("workbench");
            LoadDatabase("mechmaker");
            LoadDatabase("weaponmaker");
            LoadDatabase("camp");
            LoadDatabase("alchemy");
        }

        public Dictionary<string, CraftDatabase> GetCraftDatabases()
        {
            return craftDatabases;
        }

        public void LoadDatabase(string building)
        {
            craftDatabases.Add(building, new CraftDatabase(building));
        }

        public CraftDatabase GetDatabase(string building)
        {
            // The indexer throws KeyNotFoundException for a building that was never loaded.
            return craftDatabases[building];
        }

        public void UnlockRecipe(string building, string recipe)
        {
            if (string.IsNullOrEmpty(building))
            {
                // An empty building name is resolved by searching every database. If no recipe
                // matches, the call returns without raising any event.
                building = GetBuildingForRecipe(recipe);
                if (string.IsNullOrEmpty(building)) return;
            }
            // The database's own OnRecipeUnlocked also fires here, because the notification flag
            // defaults to true. After that, this service raises its own event with the building
            // and sends the GlobalEvents message with the recipe name as passed in.
            var cRecipe = craftDatabases[building].UnlockRecipe(recipe);
            if (OnRecipeUnlocked != null)
            {
                OnRecipeUnlocked(building, cRecipe);
            }
            GlobalEvents.Execute(CraftService.EVENT_RECIPE_UNLOCKED, building, recipe);
        }

        public void LockRecipe(string building, string recipe)
        {
            if (string.IsNullOrEmpty(building))
            {
                building = GetBuildingForRecipe(recipe);
                if (string.IsNullOrEmpty(building)) return;
            }
            var cRecipe = craftDatabases[building].LockRecipe(recipe);
        }

        public string GetBuildingForRecipe(string recipe)
        {
            foreach (KeyValuePair<string, CraftDatabase> pair in craftDatabases)
            {
                if (pair.Value.FindRecipe(recipe) != null)
                {
                    return pair.Key;
                }
            }
            return null;
        }

        public void OnCraftItem(string item)
        {
            GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("CRAFT", new string[] {item});
            // The quest system first receives a "CRAFT" event with the item name. The global event
            // name is the item name upper-cased, so crafting "Axe" fires "CRAFT_AXE".
            GlobalEvents.Execute("CRAFT_" + item.ToUpper());
        }

        public bool Craft(CraftRecipe recipe)
        {
            if (recipe.IsVisible())
            {
                if (recipe.GetPossibleCraftCount() > 0)
                {
                    // The result is rolled before ingredients are removed, with chancing on, so a
                    // weapon may come out as a suffixed variant. The branches below test the tag
                    // of the returned item.
                    Item resultItem = recipe.GetResultItem(true);
                    foreach (Item require in recipe.GetRequireItems())
                    {
                        GameController.Service<InventoryService>().RemoveItems(require.Name, require.Count);
                    }
                    if (resultItem.Tag == "instrument")
                    {
                        GameController.instance.playerEntity.GetComponent<SydaVio.Components.Character.PlayerManager>().GetSlot(0).GetComponent<SydaVio.Components.Character.PlayerHandContainer>().AddInstrument(resultItem.Name);
                        // A crafted instrument is handed over once: locking hides the recipe, so
                        // it cannot be crafted again until something unlocks it.
                        recipe.Lock();
                    }
                    else if (resultItem.Tag == "Mech")
                    {
                        GameController.instance.playerEntity.GetComponent<SydaVio.Components.Character.PlayerManager>().CreateSlot(resultItem.Name);
                    }
                    else
                    {
                        GameController.Service<InventoryService>().AddItem(resultItem.Name);
                    }
                    OnCraftItem(resultItem.Name);
                    AudioHelper.PostEvent("Play_CraftReady");
                    return true;
                }
            }
            return false;
        }

        public void Save(Hashtable dt)
        {
            foreach (KeyValuePair<string, CraftDatabase> pair in craftDatabases)
            {
                List<string> visibleRecipes = new List<string>();
                CraftRecipe[] recipes = pair.Value.GetRecipes();
                for (int i = 0; i < recipes.Length; i++)
                {
                    if (recipes[i].IsVisible())
                    {
                        visibleRecipes.Add(recipes[i].GetResultItem().Name);
                    }
                }

                // Each building key maps to a List<string> of visible result names. Hashtable.Add
                // throws if dt already holds an equal key, which is why Serialize passes a fresh
                // table.
                dt.Add(pair.Key, visibleRecipes);
            }
        }

        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            Hashtable dt = new Hashtable();
            Save(dt);
            data.Add("craftService", dt);
        }

        public static CraftService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            CraftService service = new CraftService();
            // The service starts empty and only gets databases for the buildings present in the
            // saved table, since Init is not called here.
            service.Load(data["craftService"] as Hashtable);
            return service;
        }

        public void Load(Hashtable dt)
        {
            foreach (DictionaryEntry entry in dt)
            {
                string building = (string) entry.Key;
                var recipes = entry.Value as List<string>;
                if (recipes != null)
                {
                    // Each saved building gets a freshly loaded database in which only the saved
                    // names are unlocked, with notifications suppressed by false. Recipes not in
                    // the list keep the visibility set by their config, and saved names with no
                    // matching recipe are ignored.
                    CraftDatabase database = new CraftDatabase(building);
                    for (int i = 0; i < recipes.Count; i++)
                    {
                        database.UnlockRecipe(recipes[i], false);
                    }
                    if(!craftDatabases.ContainsKey(building))
                        craftDatabases.Add(building, database);
                    else
                    {
                        craftDatabases[building] = database;
                    }
                }
            }
        }
        private bool enableAllRecipes = false;

        int MegaConsole()
        {
            GUILayout.BeginVertical(GUILayout.Width(150));
            // The toggle state persists between frames. While it is on, every frame unlocks every
            // recipe in every database without notifications, and turning it off does not lock
            // them again.
            enableAllRecipes = GUILayout.Toggle(enableAllRecipes, "Unlock all recipes");

            if (enableAllRecipes)
            {
                foreach (KeyValuePair<string, CraftDatabase> pair in craftDatabases)
                {
                    CraftRecipe[] recipes = pair.Value.GetRecipes();
                    for (int i = 0; i < recipes.Length; i++)
                    {
                        pair.Value.UnlockRecipe(recipes[i].GetResultItem().Name, false);
                    }
                }
            }
            GUILayout.EndVertical();
            return 0;
        }
    }
}
