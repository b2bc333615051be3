/*
 * Checks each configured result item name across all craft databases. An item counts when some
 * database has at least one recipe producing it and every such recipe in that database is visible.
 * The check passes when all items count, or with Not when at least one does not.
 */
using SydaVio.Core;
using SydaVio.Services.Craft;
using System.Collections.Generic;
using System.Linq;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions
{
    /// <summary>
    /// Check recipe visibly in all databases
    /// </summary>
    public class HaveRecipeConditionNode : ScriptNode
    {
        public override bool Check()
        {     
            bool invert = this.GetValue("Not", "") == "true";                  
            object[] items = GetArrayValueMeta("reciept");

            List<bool> allResults = new List<bool>();

            for(int i=0;i<items.Length;i++) {             
                // The lambdas read items[i] while i is still current only because Any runs at once
                // inside this iteration.
                List<CraftDatabase> allDb = GameController.Service<CraftService>().GetCraftDatabases().Values.ToList();

                allResults.Add(allDb.Select(
                        (database) => database.GetRecipes().Where(
                            (x) => x.GetResultItem(false).Name == (items[i] as string)
                        )
                    ).Any(
                        (recipes) => (
                            recipes.Any() && recipes.All((CraftRecipe x) => x.IsVisible())
                        )
                    ) 
                );
            }           
            return ( allResults.All(x=>x) == !invert);
        }
    }
}
