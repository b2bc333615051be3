/*
 * Shows an item cost list. Awake turns every child of this object into a hidden recipe row.
 * SetupCost fills the first rows from the item array and hides the rest, so items beyond the row
 * count are not shown.
 */
using SydaVio.Core;
using SydaVio.UI.UISystem.Base;
using SydaVio.Helpers;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow
{
	public class UICharacterTaskRecipeList : UIControl
	{
		public override void Awake()
		{
			base.Awake();
			this.recipeItems = new UICharacterTaskRecipeItem[base.transform.childCount];
			for (int i = 0; i < this.recipeItems.Length; i++)
			{
				this.recipeItems[i] = base.transform.GetChild(i).gameObject.AddComponent<UICharacterTaskRecipeItem>();
				this.recipeItems[i].gameObject.SetActive(false);
			}
		}

		public void SetupCost(Item[] items)
		{
			for (int i = 0; i < this.recipeItems.Length; i++)
			{
				if (i < items.Length)
				{
					this.recipeItems[i].gameObject.SetActive(true);
					int itemCount = GameController.Service<InventoryService>().GetItemCount(items[i].Name);
					// Placeholders are {0} translated name, {1} owned count, {2} required count
					// and {3} color, so owning 2 of 5 renders "<color=red>2/5</color>" before the
					// name, and owning 5 or more renders it in white.
					this.recipeItems[i].Setup(items[i].GetItemIconForInventory(), string.Format("<color={3}>{1}/{2}</color> {0}", new object[]
					{
						T._(items[i].GetTextName()),
						itemCount,
						items[i].Count,
						(itemCount >= items[i].Count) ? "white" : "red"
					}));
				}
				else
				{
					this.recipeItems[i].gameObject.SetActive(false);
				}
			}
		}

		private UICharacterTaskRecipeItem[] recipeItems;
	}
}
