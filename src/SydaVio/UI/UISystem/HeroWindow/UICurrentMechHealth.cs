/*
 * Displays the health of the mech chosen in the mech selector as "amount/max" text plus a fill
 * bar. Update refreshes from the selector's current character only while the main window is active
 * and the timer's Tick returns true. An EVENT_MECH_SELECTOR_CHANGED handler redraws at once for
 * the newly chosen slot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.Inventory;
using SydaVio.Entities.Player;
using SydaVio.Services;
using SydaVio.Extensions;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Extensions.Components.Inventory;

namespace SydaVio.UI.UISystem.HeroWindow
{
    internal class UICurrentMechHealth : UIControl
    {
        Text m_Text;
        Image m_FillBar;

        Timer m_Timer = new Timer( 1, -1 );

        public override void Awake()
        {
            base.Awake();

            m_Text = transform.Find( "hptext" ).GetComponent<Text>();
            m_FillBar = transform.Find( "empty-bar/filled-bar" ).GetComponent<Image>();
            GlobalEvents.AttachToEvent( "EVENT_MECH_SELECTOR_CHANGED", OnMechSelectorChanged );
        }

        public void Update()
        {
            if ( mainWindow.isActiveAndEnabled )
            {
                if ( m_Timer.Tick() )
                {
                    CharacterEntity entity = GetControl<UIMechSelectorControl>().GetCurrentCharacter();

                    // With no character selected, the previous text and bar stay as they were.
                    if ( entity != null )
                    {
                        m_Text.text = string.Format( "{0}/{1}", entity.cachedHealthComponent.Amount, entity.cachedHealthComponent.MaxAmount );
                        m_FillBar.fillAmount = entity.cachedHealthComponent.GetPercentAmount();
                    }
                }
            }
        }

        void OnMechSelectorChanged( string event_name, object[] param )
        {
            // param[0] is the player slot index of the newly chosen mech. This path reads
            // HealthComponent through GetComponent rather than the cached component used in
            // Update.
            int index = (int) param[0];

            CharacterEntity entity = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot( index );
            m_Text.text = string.Format("{0}/{1}", entity.GetComponent<HealthComponent>().Amount, entity.GetComponent<HealthComponent>().MaxAmount);
            m_FillBar.fillAmount = entity.GetComponent<HealthComponent>().GetPercentAmount();
        }
    }
}
