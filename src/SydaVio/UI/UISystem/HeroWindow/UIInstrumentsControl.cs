/*
 * Shows icons for the instruments of the character picked in the mech selector. Awake collects the
 * child icon slots, hides them all and subscribes to EVENT_MECH_SELECTOR_CHANGED, whose first
 * parameter is the selected slot index.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow
{
	internal class UIInstrumentsControl : UIControl
	{
		private Transform[] m_Instruments;
		private Image[] m_Images;

		public override void Awake()
		{
			base.Awake();
			this.m_Instruments = new Transform[this.transform.childCount];
			this.m_Images = new Image[this.m_Instruments.Length];

			for (int i = 0; i < this.m_Instruments.Length; i++)
			{
				this.m_Instruments[i] = this.transform.GetChild(i);
				this.m_Images[i] = this.m_Instruments[i].GetComponent<Image>();
				this.m_Instruments[i].gameObject.SetActive(false);
			}

			GlobalEvents.AttachToEvent("EVENT_MECH_SELECTOR_CHANGED", OnMechSelectorChanged);
		}

		private void OnMechSelectorChanged(string event_name, object[] param)
		{
			int slot = (int)param[0];
			CharacterEntity character = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(slot);
			// Only classes ordered before TECH in CharacterClass show the panel; every other class
			// hides it.
			if (character.characterClass < CharacterClass.TECH)
			{
				this.SetActive(true);
				string[] instruments = character.GetComponent<PlayerHandContainer>().GetInstruments();
				// Slots fill in child order. With 4 children and 2 instruments, the first two show
				// icons and the last two are hidden; instruments beyond the child count are not
				// shown. Each sprite path is built from the instrument name.
				for (int i = 0; i < this.m_Instruments.Length; i++)
				{
					if (i < instruments.Length)
					{
						this.m_Images[i].sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite("data/textures/icons/instruments/" + instruments[i] + ".png");
						this.m_Instruments[i].gameObject.SetActive(true);
					}
					else
					{
						this.m_Instruments[i].gameObject.SetActive(false);
					}
				}
			}
			else
			{
				this.SetActive(false);
			}
		}
	}
}
