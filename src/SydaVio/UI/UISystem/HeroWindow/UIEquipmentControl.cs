/*
 * Manages the two equipment slots of the mech picked in the mech selector: slot 0 takes "weapon"
 * items and slot 1 takes "shooting_weapon" items. Selector events reload the slots, background and
 * slot visibility, and weapon-change events refresh the data of a matching equipped item. Items
 * move through the shared UIDragCursor: clicking a filled slot lifts its item onto the cursor and
 * empties the slot, and clicking a slot while dragging equips the cursor's item if CanEquip
 * allows. Mouse clicks, the right-click menu and gamepad buttons all lead into ProcessSlotClick or
 * ProcessSlotMenu, and changes refresh the gamepad hint buttons and the mech info.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
using SydaVio.Main.UI.UISystem.HeroWindow;
using SydaVio.Components.Character;
using SydaVio.Core;

namespace SydaVio.UI.UISystem.HeroWindow
{
	internal class UIEquipmentControl : UIControl
	{
        Transform[] mSlotTransforms;
        UISlot[] mSlots;
        Image m_Image;
        /// <summary>
        /// Slot focused by gamepad navigation, -1 until the first move; once set, MoveSelected
        /// keeps it within 0..1.
        /// </summary>
        int m_SelectedItem = -1;
        /// <summary>
        /// Set only in OnMechSelectorChanged, so equipping and the menu actions need that event to
        /// have fired first.
        /// </summary>
        CharacterEntity currentEntity;
        
        public override void Awake()
		{
            base.Awake();

            Transform container = transform;

            // Exactly the first two children become slots, and their order decides which is melee
            // (0) and which is shooting (1).
            int length = 2;
            mSlotTransforms = new Transform[length];
            mSlots = new UISlot[length];

            for ( int i = 0; i < length; i++ )
            {
                mSlotTransforms[i] = container.GetChild( i );
                mSlots[i] = mSlotTransforms[i].gameObject.AddComponent<UISlot>();
                // Each slot records this panel's name as its container, the same name
                // ProcessSlotClick hands to the drag cursor.
                mSlots[i].container = container.name;
            }

            mSlots[0].SetColor( Color.red );
            mSlots[1].SetColor( new Color( 1, 0.4f, 0f, 1 ) );

            m_Image = GetComponent<Image>();

            SydaVio.Core.GlobalEvents.AttachToEvent( "EVENT_MECH_SELECTOR_CHANGED", OnMechSelectorChanged );
            SydaVio.Core.GlobalEvents.AttachToEvent( "EVENT_MECH_WEAPON_CHANGED", OnWeaponDataChanged );
        }

        void OnWeaponDataChanged( string eventName, object[] objects )
        {
            // The event arguments are positional: item name, new data table and container name;
            // only "equipment" updates apply here.
            string name = objects[0] as string;
            Hashtable data = objects[1] as Hashtable;
            string container = objects[2] as string;

            if (container != "equipment")
            {
                return;
            }

            if ( data != null && name != null )
            {
                for ( int i = 0; i < mSlots.Length; i++ )
                {
                    // A slot matches when both the name and the "guid" entry agree. The Hashtable
                    // indexer yields null for a missing key, so an item without a guid never
                    // equals a non-null event guid.
                    if ( mSlots[i].GetItem() != null && mSlots[i].GetItem().Name == name && data.ContainsKey( "guid" ) && object.Equals( data["guid"], mSlots[i].GetItem().data["guid"] ) )
                    {
                        // The table is cloned so the equipped item does not share the event's
                        // table, and SetItem is called again with the same item to redraw the
                        // slot.
                        mSlots[i].GetItem().data = (Hashtable) data.Clone();
                        mSlots[i].SetItem( mSlots[i].GetItem() );
                    }
                }
            }
        }

        void OnMechSelectorChanged( string event_name, object[] param )
        {
            int index = (int) param[0];
            currentEntity = SydaVio.Core.GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot( index );

            // Characters with class below 2 get no equipment slots. If this panel had focus, focus
            // goes to the inventory so gamepad input does not stay on hidden slots.
            if ( currentEntity.characterClass < 2 )
            {
                for ( int i = 0; i < mSlotTransforms.Length; i++ )
                {
                    mSlotTransforms[i].gameObject.SetActive( false );
                }

                if ( isFocus )
                {
                    mainWindow.SetFocus( GetControl<UIInventoryControl>() );
                }
            }
            else
            {
                for ( int i = 0; i < mSlotTransforms.Length; i++ )
                {
                    mSlotTransforms[i].gameObject.SetActive( true );
                }
            }

            m_Image.sprite = SydaVio.Core.GameController.instance.gameFacadeInstance.textureDatabase.GetSprite( currentEntity.config.GetString( "inventory_background_icon", "" ) );

            // The slots are filled from the character's equipment even when they are hidden.
            mSlots[0].SetItem( currentEntity._equipment.GetItem( 0 ) );
            mSlots[1].SetItem( currentEntity._equipment.GetItem( 1 ) );
        }

        public void Update()
        {
            // While the drop-down menu is open this panel ignores all input, so clicks reach the
            // menu instead of the slots.
            if ( GetControl<UIDropDownMenu>().isActiveAndEnabled )
            {
                return;
            }

            if ( !SydaVio.Core.GameController.instance.inputService.IsGamepad() ) ProcessMouseTooltip();

            // Mouse buttons are read straight from Input, so clicks work in either input mode;
            // only the hover tooltip is limited to mouse mode.
            if ( Input.GetMouseButtonDown( 0 ) )
            {
                int idx = GetSlotIndexUnderCursor();

                if ( idx > -1 )
                {
                    ProcessSlotClick( idx );
                }
            }

            if ( Input.GetMouseButtonDown( 1 ) )
            {
                int idx = GetSlotIndexUnderCursor();
                if ( idx > -1 )
                {
                    ProcessSlotMenu( idx );
                }
            }

            if ( isFocus )
            {
                // Left and Up step back, Right and Down step forward; stepping forward from the
                // last slot hands focus to the inventory inside MoveSelected.
                if ( SydaVio.Core.GameController.instance.inputService.DPadLeftWasPressed("herowindow") )
                {
                    MoveSelected( -1 );
                }

                if ( SydaVio.Core.GameController.instance.inputService.DPadRightWasPressed("herowindow") )
                {
                    MoveSelected( 1 );
                }

                if ( SydaVio.Core.GameController.instance.inputService.DPadDawnWasPressed("herowindow") )
                {
                    MoveSelected( 1 );
                }

                if ( SydaVio.Core.GameController.instance.inputService.DPadUpWasPressed("herowindow") )
                {
                    MoveSelected( -1 );
                }

                if ( SydaVio.Core.GameController.instance.inputService.LeftButtonWasPressed("herowindow") && m_SelectedItem > -1 )
                {
                    ProcessSlotClick( m_SelectedItem );
                }

                if ( SydaVio.Core.GameController.instance.inputService.BottomButtonWasPressed("herowindow") && m_SelectedItem > -1 )
                {
                    // Any drag is cancelled first, so the menu opens with nothing on the cursor.
                    CancelDrag( false );
                    ProcessSlotMenu( m_SelectedItem );
                }

                // The right button cancels an active drag and otherwise closes the main window.
                if ( SydaVio.Core.GameController.instance.inputService.RightButtonWasPressed("herowindow") )
                {
                    var dragCursor = GetControl<UIDragCursor>();
                    if ( dragCursor.IsVisible() )
                    {
                        CancelDrag( false );
                    }
                    else
                    {
                        mainWindow.SetActive( false );
                    }
                }

                // When no drag is shown, opens the mech window with the current character's
                // "helpwindow" and "helptitle" config strings.
                if ( SydaVio.Core.GameController.instance.inputService.TopButtonWasPressed("herowindow") && !GetControl<UIDragCursor>().IsVisible() )
                {
                    GameController.Service<UIWindowServices>().GetWindow<UIMechWindow>().SetActive( true );

                    var currentEntity = GetControl<UIMechSelectorControl>().GetCurrentCharacter();

                    GameController.Service<UIWindowServices>().GetWindow<UIMechWindow>().Setup( currentEntity.config.GetString("helpwindow"), currentEntity.config.GetString("helptitle") );
                }
            }
        }

        /// <summary>
        /// If the drag started in this panel, the origin slot is clicked again so ProcessSlotClick
        /// re-equips the item there when CanEquip allows. Otherwise, unless onlyForMe is true, the
        /// inventory, chest and forge controls are each asked to cancel, with true passed.
        /// </summary>
        public void CancelDrag( bool onlyForMe = false )
        {
            UIDragCursor dragCursor = GetControl<UIDragCursor>();

            if ( dragCursor.container == transform.name && dragCursor.IsVisible() )
            {
                ProcessSlotClick( dragCursor.index );
            }
            else if ( !onlyForMe )
            {
                GetControl<UIInventoryControl>().CancelDrag( true );
                GetControl<UIChestControl>().CancelDrag( true );
                GetControl<UIForgeControl>().CancelDrag( true );
            }
        }

        void ProcessSlotMenu( int slotIndex )
        {
            // Empty slots open no menu.
            if ( mSlots[slotIndex].IsEmpty() ) return;

            UIDropDownMenu menu = GetControl<UIDropDownMenu>();
            menu.transform.position = mSlotTransforms[slotIndex].position;

            var item = mSlots[slotIndex].GetItem();

            var actions = new List<UIPopupAction>();
            
            

            if ( !item.IsQuest() )
            {
                // Both actions are inserted at index 0, so Unequip ends up before Drop. Quest
                // items get no Drop action.
                actions.Insert( 0, new UIDelegatePopupAction( "_MENU_DROP", () =>
                {
                    // Drop spawns the item in the world first, then clears the slot on the
                    // character and in the UI and redraws the mech info.
                    DropItem( item );
                    currentEntity.Equip( Item.GetEmpty(), slotIndex, false );
                    mSlots[slotIndex].SetItem( Item.GetEmpty() );
                    GetControl<UIMechSelectorControl>().RedrawInfo();
                } ) );
            }

            actions.Insert( 0, new UIDelegatePopupAction( "_MENU_UNEQUIP", () =>
            {
                currentEntity.Equip( Item.GetEmpty(), slotIndex, true );

                mSlots[slotIndex].SetItem( Item.GetEmpty() );

                GetControl<UIMechSelectorControl>().RedrawInfo();
            } ) );

            PopupHelper.PushWeaponAction( mSlots[slotIndex], actions, false );


            menu.Setup( mSlots[slotIndex].GetItem().GetTextName(), actions.ToArray(), this );
        }

        public void DropItem( Item item )
        {
            var playerManager = GameController.instance.playerEntity.GetCurrentCharacter();
            // Spawns the item's name, count and data at the current character's position, raised
            // by its height, facing its forward direction.
            gameObject.DropItem( item.Name, item.Count, item.data, playerManager.transform.position + Vector3.up * playerManager.height, playerManager, playerManager.transform.forward );
        }

        /// <summary>
        /// Slot 0 accepts only "weapon" and slot 1 only "shooting_weapon", each with SubTag equal
        /// to the character's "weaponTag". For example, a shooting weapon dropped on slot 0 is
        /// refused; it stays on the cursor.
        /// </summary>
        private bool CanEquip( Item item, int index)
        {
            if ( index == 0 )
            {
                return item.Tag == "weapon" && item.SubTag == currentEntity.config.GetString( "weaponTag" );
            }
            else if ( index == 1 )
            {
                return item.Tag == "shooting_weapon" && item.SubTag == currentEntity.config.GetString( "weaponTag" );
            }
            else return false;
        }

        void ProcessSlotClick( int slotIndex )
        {
            UIDragCursor dragCursor = GetControl<UIDragCursor>();

            if ( dragCursor.IsVisible() )
            {
                // A refused item stays on the cursor, and the sound plays either way.
                if ( CanEquip( dragCursor.GetItem(), slotIndex ) )
                {
                    currentEntity.Equip( dragCursor.GetItem(), slotIndex, true );
                    mSlots[slotIndex].SetItem( dragCursor.GetItem() );
                    dragCursor.Hide();
                }
                AudioHelper.PostEvent( "Play_ItemChose" );
            }
            else
            {
                if ( !mSlots[slotIndex].IsEmpty() )
                {
                    // Lifting puts the item on the cursor tagged with this panel's name and the
                    // slot index, which CancelDrag later uses to put it back. The slot is then
                    // emptied on the character and in the UI.
                    mSlots[slotIndex].SetEnabledProgressBar( false );
                    dragCursor.Show( mSlots[slotIndex].GetItem(), transform.name, slotIndex );
                    if ( SydaVio.Core.GameController.instance.inputService.IsGamepad() )
                    {
                        // With a gamepad, MoveSelected(0) places the cursor over the current slot,
                        // because the cursor only follows the mouse.
                        MoveSelected( 0 );
                    }
                    currentEntity.Equip( Item.GetEmpty(), slotIndex, false );
                    mSlots[slotIndex].SetItem( Item.GetEmpty() );
                    AudioHelper.PostEvent( "Play_ItemChose" );
                }
            }

            // Hints and mech info are redrawn after every click, even a click that changed
            // nothing.
            UpdateContextButtons();
            GetControl<UIMechSelectorControl>().RedrawInfo();
        }

        /// <summary>
        /// Routes by tag alone, "shooting_weapon" to slot 1 and anything else to slot 0, without
        /// CanEquip's SubTag check.
        /// </summary>
        public void Equip( Item item )
        {
            if ( item.Tag == "shooting_weapon" )
            {
                currentEntity.Equip( item, 1, true );
                mSlots[1].SetItem( item );
            }
            else
            {
                currentEntity.Equip( item, 0, true );
                mSlots[0].SetItem( item );
            }

            GetControl<UIMechSelectorControl>().RedrawInfo();
        }

        int GetSlotIndexUnderCursor()
        {
            PointerEventData pointerData = new PointerEventData( EventSystem.current );
            pointerData.position = Input.mousePosition;

            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll( pointerData, raycastResults );

            for (int i = 0; i < raycastResults.Count; i++)
            {
                // Only a hit on a slot's root transform counts; the first such hit in raycast
                // order wins, else -1.
                int idx = System.Array.IndexOf<Transform>(mSlotTransforms, raycastResults[i].gameObject.transform);
                if (idx > -1)
                {
                    return idx;
                }
            }
            return -1;
        }

        void MoveSelected( int delta )
        {
            // With nothing selected, any move lands on the last slot: from -1, both
            // MoveSelected(0) and MoveSelected(1) select slot 1.
            if ( m_SelectedItem < 0 )
            {
                m_SelectedItem = mSlots.Length - 1;
            }
            else
            {
                // Moving forward from the last slot hands focus to the inventory and leaves
                // m_SelectedItem unchanged.
                if ( m_SelectedItem == mSlots.Length - 1 && delta == 1 )
                {
                    UIDragCursor dragCursor = GetControl<UIDragCursor>();
                    mainWindow.SetFocus( GetControl<UIInventoryControl>() );
                    GetControl<UIInventoryControl>().OnSwitchFocus( -1 );
                    SydaVio.Core.GameController.instance.inputService.DropEvent();
                }
                else
                {
                    m_SelectedItem += delta;
                    // Going back from slot 0 wraps to the last slot: 0 + (-1) = -1, reset to 1. No
                    // upper wrap is needed because forward from the last slot takes the branch
                    // above.
                    if ( m_SelectedItem < 0 )
                    {
                        m_SelectedItem = mSlots.Length - 1;
                    }
                }
            }

            if ( isFocus )
            {
                UIDragCursor dragCursor = GetControl<UIDragCursor>();

                for ( int i = 0; i < mSlots.Length; i++ )
                {
                    mSlots[i].SetFocus( i == m_SelectedItem );

                    if ( i == m_SelectedItem && dragCursor.IsVisible() )
                    {
                        // The cursor sits at the slot position offset by half the slot width on
                        // both axes; a slot 80 wide puts it 40 right and 40 up.
                        dragCursor.transform.position = mSlotTransforms[i].position + (Vector3)(mSlots[i].GetComponent<RectTransform>().sizeDelta.x / 2 * Vector2.one);
                    }
                }
            }

            UpdateContextButtons();

            // By this point m_SelectedItem is at least 0, so the info panel shows the selected
            // slot's item or is cleared.
            if ( !mSlots[m_SelectedItem].IsEmpty() )
            {
                SetInfo( mSlots[m_SelectedItem].GetItem() );
            }
            else
            {
                SetInfo( null );
            }
        }

        /// <summary>
        /// Entered when focus arrives from the inventory: selects slot 0 and highlights it without
        /// moving.
        /// </summary>
        public void OnSwitchFocus()
        {
            m_SelectedItem = 0;
            MoveSelected( 0 );
        }

        public override void SetFocus( bool flag )
        {
            base.SetFocus( flag );

            // Losing focus clears every slot highlight.
            if ( !flag )
            {
                for ( int i = 0; i < mSlots.Length; i++ )
                {
                    mSlots[i].SetFocus( false );
                }
            }
            else
            {
                // Gaining focus first empties the chest window's button panel, if there is one,
                // then sets this panel's own hints. With a gamepad, MoveSelected(0) restores the
                // highlight, and it picks the last slot if none was chosen.
                var buttons = GetControl<UIContextButtonPanel>( "chest-window/content-buttons" );
                if ( buttons != null ) buttons.Reset();
                UpdateContextButtons();

                if ( SydaVio.Core.GameController.instance.inputService.IsGamepad() )
                {
                    MoveSelected( 0 );
                }
            }
        }

        public void SetupContextButtons( string[] buttons, string[] labels )
        {
            // No callbacks are passed, so the button panel only shows hints and reacts to no mouse
            // clicks.
            GetControl<UIContextButtonPanel>( "content-buttons" ).SetupButtons( buttons, labels );
        }

        void UpdateContextButtons()
        {
            // Button ids go to InputService for their icons, and labels are translation keys.
            // Mouse mode clears all hints; with a gamepad and no slot selected, the earlier hints
            // stay.
            if ( SydaVio.Core.GameController.instance.inputService.IsGamepad() )
            {
                UIDragCursor dragCursor = GetControl<UIDragCursor>();

                if ( m_SelectedItem > -1 )
                {
                    if ( !mSlots[m_SelectedItem].IsEmpty() )
                    {
                        // During a drag the same three hints show whether or not the slot is
                        // filled; without a drag, a filled slot adds the menu and drag hints.
                        if ( dragCursor.IsVisible() )
                        {
                            SetupContextButtons( new string[] { "dpad", "4", "2" }, new string[] { "_MENU_NAVIGATION", "_MENU_DROP", "_MENU_CANCEL" } );
                        }
                        else
                        {
                            SetupContextButtons( new string[] { "1", "dpad", "3", "4", "2" }, new string[] { "_MENU_MECH_INFO", "_MENU_NAVIGATION", "_MENU_MENU", "_MENU_DRAG", "_MENU_CLOSE" } );
                        }
                    }
                    else
                    {
                        if ( dragCursor.IsVisible() )
                        {
                            SetupContextButtons( new string[] { "dpad", "4", "2" }, new string[] { "_MENU_NAVIGATION", "_MENU_DROP", "_MENU_CANCEL" } );
                        }
                        else
                        {
                            SetupContextButtons( new string[] { "1", "dpad", "2" }, new string[] { "_MENU_MECH_INFO", "_MENU_NAVIGATION", "_MENU_CLOSE" } );
                        }
                    }
                }
            }
            else
            {
                SetupContextButtons( new string[0], new string[0] );
            }
        }

        public void SetInfo( Item item )
        {
            // Passing null clears the info panel.
            GetControl<UIContextMenuPanel>( "inventory-contents/right/info-panel" ).SetInfo( item, false );
        }

        public void ProcessMouseTooltip()
        {
            int idx = GetSlotIndexUnderCursor();
            if ( idx > -1 )
            {
                if ( !mSlots[idx].IsEmpty() )
                {
                    SetInfo(mSlots[idx].GetItem());
                }
                else
                {
                    SetInfo(null);
                }
            }

            // When the cursor is off every slot, the info panel is cleared only if
            // IsCursorOutOfControl() returns false; otherwise it is left as it is.
            if ( idx == -1 && !IsCursorOutOfControl() )
            {
                SetInfo( null );
            }
        }
    }
}
