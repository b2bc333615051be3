/*
 * Holds the craft recipes of one building, built from the "craft" table of
 * GameController.instance.database. Each section whose "owner" list contains the building name
 * becomes a CraftRecipe, and the section name is used as the result item name. Lookups, unlocks
 * and locks all match a recipe by that result name and act only on the first match. They return
 * that recipe, or null when no recipe matches.
 */
using System.Collections.Generic;
using System.Linq;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.Components.Character.Interfaces;
using UnityEngine;

namespace SydaVio.Services.Craft
{
    public class CraftDatabase
    {
        public delegate void RecipeUnlockedDelegate(CraftRecipe recipe);

        /// <summary>
        /// Raised only by UnlockRecipe, and only when a recipe matched and its isWorkNotification
        /// argument is true.
        /// </summary>
        public event RecipeUnlockedDelegate OnRecipeUnlocked;
        private List<CraftRecipe> recipes = new List<CraftRecipe>();

        public CraftDatabase(string building)
        {
            IniDataAcessor accessor = GameController.instance.database.GetTable("craft");
            // A section listed for several owners, for example "workbench,camp", is loaded into
            // each of those buildings' databases as a separate CraftRecipe object with its own
            // lock state.
            var sections = from section in accessor.GetSectionNames()
                let owner = accessor.GetStringArray(section, "owner")
                where owner.Contains(building)
                select section;

            foreach (string section in sections)
            {
                recipes.Add(new CraftRecipe(section, new IniSectionAccessor(accessor, section)));
            }
        }

        public CraftRecipe[] GetRecipes()
        {
            return recipes.ToArray();
        }

        public CraftRecipe FindRecipe(string recipe)
        {
            for (int i = 0; i < recipes.Count; i++)
            {
                if (recipes[i].GetResultItem().Name == recipe)
                {
                    return recipes[i];
                }
            }
            return null;
        }

        public CraftRecipe UnlockRecipe(string recipe, bool isWorkNotification = true)
        {
            // The loop body returns on the first match, so if two recipes share a result name only
            // the earlier one is unlocked.
            foreach (CraftRecipe r in recipes.Where((t) => t.GetResultItem().Name == recipe))
            {
                r.Unlock();
                if (OnRecipeUnlocked != null && isWorkNotification)
                {
                    OnRecipeUnlocked(r);
                }
                return r;
            }
            return null;
        }

        public CraftRecipe LockRecipe(string recipe)
        {
            // Like UnlockRecipe this acts only on the first match, but it raises no event.
            foreach (CraftRecipe r in recipes.Where((t) => t.GetResultItem().Name == recipe))
            {
                r.Lock();
                return r;
            }
            return null;
        }
        
    }
}
