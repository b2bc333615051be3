/*
 * Writes the localized description of the selected recipe's result item into the first child Text
 * each time the craft list broadcasts a selection.
 */
using UnityEngine;
using SydaVio.UI.UISystem.Base;

using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Services.Craft;


namespace SydaVio.UI.UISystem.CampWindow
{
	class UIRecipeDescriptionControl : UIControl
	{	
		Text m_Text;

		public override void Awake ()
		{
			base.Awake ();

			m_Text = GetComponentInChildren<Text> ();

			GlobalEvents.AttachToEvent(UICraftList.EVENT_CRAFT_RECIPE_SELECTED, 
				( s, o) => 
				{
					CraftRecipe recipe = (CraftRecipe)o[0];
					m_Text.text = TranslationsDataBase.GetString(recipe.GetResultItem( false ).GetDescription(), true);
				});
		}
	}


}
