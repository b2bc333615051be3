/*
 * A cell that floats under the mouse and carries the item being dragged between panels, showing
 * its icon, count and a rarity marker. Show fills it and records the origin container name and
 * slot index, which UIEquipmentControl reads to return the item on cancel; Hide just deactivates
 * it. UpdateColor tints its background with an equipment slot colour when the current mech can
 * equip the item. The tint is recomputed whenever the selected mech changes while the cell is
 * visible.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.Inventory;
using Item = SydaVio.Extensions.Components.Inventory.Item;
using SydaVio.Main.DownPanel;
using SydaVio.Entities.Player;
using SydaVio.Services;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.UI.UISystem.MechWindow;
using SydaVio.Extensions;
using SydaVio.Main.Helpers;
using SydaVio.Core;

namespace SydaVio.UI.UISystem.HeroWindow
{
	internal class UIDragCursor : UIControl
	{
        Item m_Item;
        Image m_Icon;
        Text m_Text;
        Image m_CellImage;

        /// <summary>
        /// Children of "color", one per rarity marker, matched to the item's rare colour by
        /// GameObject name.
        /// </summary>
        Transform[] m_Colors;

        public string container;
        public int index;

        public override void Awake()
        {
            base.Awake();

            m_CellImage = GetComponent<Image>();
            m_Icon = transform.Find( "icon" ).GetComponent<Image>();
            m_Text = transform.Find( "count" ).GetComponent<Text>();
            m_Colors = new Transform[transform.Find( "color" ).childCount];

            for ( int i = 0; i < transform.FindChild( "color" ).childCount; i++ )
            {
                m_Colors[i] = transform.FindChild( "color" ).GetChild( i );
            }
            DisableColors();

            m_Icon.enabled = false;
            m_Text.enabled = false;

            Hide();

            // Equippability depends on the selected mech, so the tint is recomputed on each
            // selector change, but only while a drag is shown.
            SydaVio.Core.GlobalEvents.AttachToEvent( "EVENT_MECH_SELECTOR_CHANGED", (eventName, objects)=>
                {
                    if ( IsVisible() )
                    {
                        UpdateColor();
                    }
                } );
        }

        public void DisableColors()
        {
            for ( int i = 0; i < m_Colors.Length; i++ )
            {
                m_Colors[i].gameObject.SetActive( false );
            }
        }

        /// <summary>
        /// Activates only the child whose name equals color; null matches no name, so
        /// EnableColor(null) hides every marker.
        /// </summary>
        public void EnableColor( string color )
        {
            for ( int i = 0; i < m_Colors.Length; i++ )
            {
                if ( m_Colors[i].name == color )
                {
                    m_Colors[i].gameObject.SetActive( true );
                }
                else
                {
                    m_Colors[i].gameObject.SetActive( false );
                }
            }
        }

        public void SetItem( Item item )
        {
            m_Item = item;

            // An item with Count 0 or less is drawn as an empty cell.
            if ( m_Item != null && m_Item.Count > 0 )
            {
                m_Icon.enabled = true;
                m_Icon.sprite = m_Item.GetItemIconForInventory();
                m_Text.enabled = true;
                m_Text.text = m_Item.Count.ToString();

                EnableColor( m_Item.GetRareColor() );
            }
            else
            {
                m_Icon.enabled = false;
                m_Text.enabled = false;

                EnableColor( null );
            }
        }

        public Item GetItem()
        {
            return m_Item;
        }

        public void LateUpdate()
        {
            // With a gamepad the cell is not moved here; UIEquipmentControl.MoveSelected places it
            // over the focused slot.
            if ( !GameController.instance.inputService.IsGamepad() )
            {
                transform.position = Input.mousePosition;
            }
        }

        public bool IsVisible()
        {
            return gameObject.activeSelf;
        }

        public void Show( Item item, string container, int index )
        {
            SetItem( item );
            gameObject.SetActive( true );
            this.container = container;
            this.index = index;

            UIEquipmentControl contol = GetControl<UIEquipmentControl>();
            UpdateColor();
        }

        public void UpdateColor()
        {
            // These tints match the slot colours set in UIEquipmentControl.Awake: red for melee
            // slot 0 and orange (1, 0.4, 0) for shooting slot 1.
            if ( CanEquip() )
            {
                if ( m_Item.Tag == "shooting_weapon" )
                {
                    m_CellImage.color = new Color( 1, 0.4f, 0f, 1 );
                }
                else
                {
                    m_CellImage.color = Color.red;
                }
            }
            else
            {
                m_CellImage.color = m_Item.GetColor();
            }
        }

        public bool CanEquip()
        {
            // Requires Tag "weapon" or "shooting_weapon" and a SubTag equal to the current
            // character's "weaponTag" config string, which defaults to empty. Unlike
            // UIEquipmentControl.CanEquip, this check ignores which slot would take the item.
            return ( m_Item.Tag == "weapon" || m_Item.Tag == "shooting_weapon" ) && m_Item.SubTag == GetControl<UIMechSelectorControl>().GetCurrentCharacter().config.GetString( "weaponTag", "" );
        }

        public void Hide()
        {
            gameObject.SetActive( false );
        }

        public void SetColor( Color color )
        {
            m_CellImage.color = color;
        }
	}
}
