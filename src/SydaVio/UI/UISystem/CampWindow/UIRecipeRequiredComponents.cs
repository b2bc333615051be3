/*
 * Lists a selected recipe's required items in a fixed set of child slots. Awake caches each slot's
 * transform, icon image and text. On each selection event it hides every slot, then fills one slot
 * per required item with its icon and owned/required counts. A recipe must not need more items
 * than there are child slots.
 */
using System;

using UnityEngine;
using SydaVio.UI.UISystem.Base;

using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Services.Craft;

using SydaVio.Extensions.Components.Inventory;

using SydaVio.Helpers;

namespace SydaVio.UI.UISystem.CampWindow
{

	class UIRecipeRequiredComponents : UIControl
	{	
		Transform[] m_Transforms;
		Image[] m_Images;
		Text[] m_Texts;

		public override void Awake ()
		{
			base.Awake ();

			m_Transforms = new Transform[transform.childCount];
			m_Images = new Image[m_Transforms.Length];
			m_Texts = new Text[m_Transforms.Length];

			for (int i = 0; i < m_Transforms.Length; i++) {
				m_Transforms[i] = transform.GetChild(i);
				// The icon comes from each slot's child named "Image"; the text is the first Text
				// anywhere in the slot.
				m_Images[i] = m_Transforms[i].Find("Image").GetComponentInChildren<Image>();
				m_Texts[i] = m_Transforms[i].GetComponentInChildren<Text>();
			}

			GlobalEvents.AttachToEvent(UICraftList.EVENT_CRAFT_RECIPE_SELECTED, 
				( s, o) => 
				{
					Reset ();
					CraftRecipe recipe = (CraftRecipe)o[0];

					Item[] items = recipe.GetRequireItems();

					for (int i = 0; i < items.Length; i++) {
						m_Transforms[i].gameObject.SetActive( true );
						m_Images[i].sprite = items[i].GetItemIconForInventory();
						int count = GameController.Service<InventoryService> ().GetItemCount (items [i].Name);

						// Counts turn red when the player has too few. Example: need 3, have 2
						// gives "<color=red>2/3</color>" followed by the plural name, since Count
						// > 1 uses T.Many.
						if (count >= items [i].Count) {

							m_Texts [i].text = string.Format ("{0}/{1} {2}", 
							                                 GameController.Service<InventoryService> ().GetItemCount (items [i].Name),
							                                 items [i].Count,
							                                 items [i].Count > 1 ? T.Many (items [i].GetTextNameKey ()) : items [i].GetTextName ());

						} else {
							m_Texts[i].text = string.Format("<color=red>{0}/{1}</color> {2}", 
							                                 GameController.Service<InventoryService> ().GetItemCount (items [i].Name),
							                                 items[i].Count,
							                                 items[i].Count > 1 ? T.Many(items[i].GetTextNameKey()) : items[i].GetTextName () );
						}
					}
					
				});

			// Starts with every slot hidden until the first selection.
			Reset ();
		}
		
		public void Reset()
		{
			for (int i = 0; i < m_Transforms.Length; i++) {
				m_Transforms[i].gameObject.SetActive( false );	
			}
		}
	}


}
