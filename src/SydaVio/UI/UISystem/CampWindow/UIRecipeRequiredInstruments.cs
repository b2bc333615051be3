/*
 * Shows icons for the tools a selected recipe needs, white when the character in player slot 0
 * holds that instrument and red when it doesn't. The whole control hides when the recipe needs no
 * tools. Icons load from a path built from each tool name.
 */
using UnityEngine;
using SydaVio.UI.UISystem.Base;

using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Services.Craft;
using SydaVio.Components.Character;
using SydaVio.Entities.Player;

namespace SydaVio.UI.UISystem.CampWindow
{
	class UIRecipeRequiredInstruments : UIControl
	{	
		Image[] m_Images;
		Transform[] m_Transforms;

		public override void Awake ()
		{
			base.Awake ();

			// Icon slots are the children of "icons"; each one's Image is cached by index.
			m_Transforms = new Transform[transform.FindChild("icons").childCount];
			m_Images = new Image[m_Transforms.Length];

			for (int i = 0; i < m_Images.Length; i++) {
				m_Transforms[i] = transform.FindChild("icons").GetChild(i);
				m_Images[i] = m_Transforms[i].GetComponent<Image>();
			}

			GlobalEvents.AttachToEvent(UICraftList.EVENT_CRAFT_RECIPE_SELECTED, 
				( s, o) => 
				{
					Reset ();
					CraftRecipe recipe = (CraftRecipe)o[0];

					string[] tools = recipe.GetRequiredInstruments();
					if (tools == null || tools.Length == 0) {
						SetActive(false);
					} else {

						SetActive(true);

						CharacterEntity sEntity = GameController.instance.playerEntity.GetComponent<PlayerManager> ().GetSlot(0);

						
						// Slots past the number of tools are hidden, and tools past the number of
						// slots are not shown.
						for (int i = 0; i < m_Transforms.Length; i++) {

							if( i < tools.Length){
								m_Transforms[i].gameObject.SetActive( true );
								m_Images[i].sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(
									"data/textures/icons/instruments/"+tools[i]+".png");
								
								if (sEntity.GetComponent<PlayerHandContainer> ().HasInstrument (tools [i])) {
									m_Images [i].color = UnityEngine.Color.white;
								} else {
									m_Images [i].color = UnityEngine.Color.red;
								}
	 						} else {
								m_Transforms[i].gameObject.SetActive( false );
							}
						}
					}
					
				});

			Reset ();
		}
		
		/// <summary>
		/// Hides the whole control, so it only reappears after a selection that needs tools.
		/// </summary>
		public void Reset()
		{
			SetActive (false);
		}
	}


}
