/*
 * Unlocks the recipe named by "recipe" when "visible" is exactly "true" and locks it otherwise.
 * Both craft service calls get null as their first argument.
 */
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class ToggleRecipeAction : QuestPackNode
    {
		public override void Do()
		{
			string recipe = GetValueMeta("recipe") as string;
			bool visible = GetValueMeta("visible") as string == "true";
            if(visible)
            {
                Core.GameController.Service<SydaVio.Services.Craft.CraftService>().UnlockRecipe(null, recipe);
            } 
            else
            {
                Core.GameController.Service<SydaVio.Services.Craft.CraftService>().LockRecipe(null, recipe);
            }
		
		}
    }
}
