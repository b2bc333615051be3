/*
 * Shows the contents of an InventoryGrid, such as a chest, in a fixed set of UISlot children under
 * "chest". It lets the player drag items in, take them into the "inventory", equip weapons or drop
 * items. Setup binds the grid and shows the panel, and Sync copies grid items into the slots.
 * Every later change is written through the grid's SetItemWithEvent, and OnInventoryChanged
 * mirrors INVENTORY_SLOT_CHANGED events for the bound grid back into mSlots. Update handles mouse
 * clicks, right-click menus and tooltips, and with focus it handles gamepad moves over a four-wide
 * layout. Moving left from the first column hands focus to the inventory control.
 */
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.DownPanel;
using SydaVio.Main.Interfaces;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SydaVio.Main.UI.UISystem.HeroWindow;
using UnityEngine.EventSystems;

namespace SydaVio.UI.UISystem.HeroWindow
{
	
	internal class UIChestControl : UIControl
	{		
		/// <summary>
		/// While true, a click that carries a dragged item only plays the sound; Setup clears it.
		/// </summary>
		public bool isLocked = false;
		/// <summary>
		/// -1 means no gamepad selection; any mouse click resets it to -1.
		/// </summary>
		private int m_SelectedItem = -1;

		private Transform[] mSlotTransforms;
		private UISlot[] mSlots;

		public string move_menu_header = "_MENU_MOVE_TO_CHEST";

		private InventoryGrid currentGrid;

		public override void Awake ()
		{
			base.Awake ();

			// One UISlot per child of "chest", in child order, so slot i is the i-th child and is
			// meant to show grid item i.
			Transform slotsRoot = transform.Find ("chest");
			mSlotTransforms = new Transform[slotsRoot.childCount];
			mSlots = new UISlot[slotsRoot.childCount];

			for (int i = 0; i < slotsRoot.childCount; ++i) {
				mSlotTransforms [i] = slotsRoot.GetChild (i);
				mSlots [i] = mSlotTransforms [i].gameObject.AddComponent<UISlot> ();
				mSlots [i].container = slotsRoot.name;
			}

			// The panel stays hidden until Setup binds a grid.
			SetActive (false);

			GlobalEvents.AttachToEvent ("INVENTORY_SLOT_CHANGED", OnInventoryChanged);
			GlobalEvents.AttachToEvent ("EVENT_MECH_SELECTOR_CHANGED", OnMechSelectorChanged);
			GlobalEvents.AttachToEvent ("EVENT_ITEM_PROGRESS_UPDATE", OnProcessUpdate);
		}

		public InventoryGrid GetGrid()
		{
			return currentGrid;
		}

		public void OnProcessUpdate (string eventName, object[] parameters)
		{
			// parameters[0] must be a boxed int slot index and parameters[1] a boxed float, or the
			// casts throw.
			int index = (int)parameters [0];
			float process = (float)parameters [1];

			mSlots [index].SetProgress (process);
		}

		public void UpdateColors ()
		{
			UIEquipmentControl equipController = GetControl<UIEquipmentControl>();

			// Equipable weapons are highlighted: shooting weapons orange (1, 0.4, 0) and other
			// equipable weapons red. Other items use their own colour and empty slots are white.
			for (int i = 0; i < mSlots.Length; ++i) {
				if (!mSlots [i].IsEmpty ()) {
					if (CanEquip (mSlots [i].GetItem())) {
						if (mSlots [i].GetItem().Tag == "shooting_weapon") {
							mSlots [i].SetColor (new Color (1f, 0.4f, 0f, 1f));
						} else {
							mSlots [i].SetColor (Color.red);
						}
					} else {
						mSlots [i].SetColor (mSlots [i].GetItem().GetColor ());	
					}
				} else {
					mSlots [i].SetColor (Color.white);
				}
			}
		}

		private void OnMechSelectorChanged (string event_name, object[] param)
		{
			UpdateColors ();
		}

		public Item Receive (Item item)
		{
			// Returns whatever the grid's AddItem returns; this control does not change its slots
			// here.
			return currentGrid.AddItem (item);
		}

		public bool IsGrid (InventoryGrid grid)
		{
			return currentGrid == grid;
		}

		public void Setup (SydaVio.Extensions.Components.Inventory.InventoryGrid grid, Sprite backgroundSprite, string name)
		{
			SetActive (true);
			transform.Find ("background-image").GetComponent<Image> ().sprite = backgroundSprite; 
			transform.Find ("header/header-text").GetComponentInChildren<Text> ().text = TranslationsDataBase.GetString (name, true);

			// currentGrid must be assigned before Sync, because Sync reads it.
			currentGrid = grid;

			Sync ();

			GetControl<UITabHeroWindow> ().SelectTab (0);

			mainWindow.SetFocus (this);

			foreach (UISlot slot in mSlots) {
				slot.grid = grid;
			}

			UIContextButtonPanel cbp = GetControl<UIContextButtonPanel> ("chest-window/content-buttons");
			cbp.SetActive (true);

			isLocked = false;
			UpdateColors ();
		}

		public void Sync ()
		{
			for (int i = 0; i < mSlots.Length; ++i) {				
				mSlots [i].SetItem (currentGrid.GetItem (i));
			}
		}

		public void OnInventoryChanged (string event_name, object[] param)
		{
			// param[0] is cast but unused; param[1] is the slot index, param[2] the item and
			// param[3] the grid that changed.
			string categoryName = (string)param [0];
			SydaVio.Extensions.Components.Inventory.InventoryGrid grid = param [3] as SydaVio.Extensions.Components.Inventory.InventoryGrid;

            if (grid == currentGrid) {
                int slotIndex = (int)param [1];
                Item item = (Item)param [2];

                mSlots [slotIndex].SetItem (item);			
            }
			
			// Colours are recomputed for every change, including changes to grids other than the
			// bound one.
			UpdateColors ();
		}

		public void Update ()
		{
			UIDropDownMenu dropDownMenu = GetControl<UIDropDownMenu> ();
			// Input is skipped entirely while the drop-down menu is open, so clicks on it do not
			// also reach the slots.
			if (dropDownMenu.isActiveAndEnabled) {
				return;
			}

			if (Input.GetMouseButtonDown (0) || Input.GetMouseButtonDown (1)) {
				m_SelectedItem = -1;
				for (int i = 0; i < mSlots.Length; ++i) { 
					mSlots [i].SetFocus (false); 
				}
			}

            if (!GameController.instance.inputService.IsGamepad()) ProcessMouseTooltip ();

			if (Input.GetMouseButtonDown (0)) {
				int clickedTab = GetSlotIndexUnderCursor ();

				if (clickedTab > -1) {
					ProcessSlotClick (clickedTab);
				}
			}

			if (Input.GetMouseButtonDown (1)) {
				int clickedTab = GetSlotIndexUnderCursor ();

				if (clickedTab > -1) {
					ProcessSlotMenu (clickedTab);
				}
			}

			if (isFocus) {
				// Left and right move by 1 and up and down by 4, which treats the slots as rows of
				// four.
				if (GameController.instance.inputService.DPadLeftWasPressed ("herowindow")) {					
					AudioHelper.PostEvent ("Play_MenuPressButton");
					MoveSelected (-1);
				}

				if (GameController.instance.inputService.DPadRightWasPressed ("herowindow")) {					
					AudioHelper.PostEvent ("Play_MenuPressButton");
					MoveSelected (1);
				}

				if (GameController.instance.inputService.DPadDawnWasPressed ("herowindow")) {					
					AudioHelper.PostEvent ("Play_MenuPressButton");
					MoveSelected (4);
				}

				if (GameController.instance.inputService.DPadUpWasPressed ("herowindow")) {					
					AudioHelper.PostEvent ("Play_MenuPressButton");
					MoveSelected (-4);
				}

				if (GameController.instance.inputService.TopButtonWasPressed ("herowindow")) {
					TakeAll ();
				}

				if (GameController.instance.inputService.LeftButtonWasPressed ("herowindow") && m_SelectedItem > -1) {
					ProcessSlotClick (m_SelectedItem);
				}
					
				if (GameController.instance.inputService.BottomButtonWasPressed ("herowindow") && m_SelectedItem > -1) {
					// The drag is cancelled first so the menu opens without an item held on the
					// cursor.
					CancelDrag ();
					ProcessSlotMenu (m_SelectedItem);
				}

				// The first press drops a held drag; a later press closes the whole window.
				if (GameController.instance.inputService.RightButtonWasPressed ("herowindow")) {
					UIDragCursor cursor = GetControl<UIDragCursor> ();
					if (cursor.IsVisible ()) {
                        CancelDrag();
					} else {
	                    AudioHelper.PostEvent("Play_CloseWindow");
	                    mainWindow.SetActive(false);
					}
				}
			}
		}

        public void TakeAll()
        {
			AudioHelper.PostEvent ("Play_MenuPressButton");

			// Each entry with a name and a positive count is added to "inventory" and then
			// emptied; the result of AddItem is not checked.
			for (int i = 0; i < currentGrid.Count; ++i) {
				Item item = currentGrid.GetItem (i);

				if (item != null && item.Name != null && item.Count > 0) {
					GameController.Service<InventoryService>().AddItem (item, "inventory");
					currentGrid.SetItemWithEvent (i, Item.GetEmpty ());
				}
			}
        }

		public void CancelDrag (bool onlyForMe = false)
		{
			UIDragCursor cursor = GetControl<UIDragCursor> ();

			// An item dragged from this control is put back by re-clicking its origin slot.
			// Otherwise the equipment and inventory controls are asked with onlyForMe true, which
			// stops them from calling back here.
			if (cursor.container == transform.name && cursor.IsVisible ()) {
				ProcessSlotClick (cursor.index);				
			}
			else if(!onlyForMe)
			{
				GetControl<UIEquipmentControl> ().CancelDrag (true);
				GetControl<UIInventoryControl> ().CancelDrag (true);
			}
		}

		private void MoveSelected (int delta)
		{
			// The first move only selects slot 0, whatever the delta.
			if (m_SelectedItem < 0) { 
				m_SelectedItem = 0; 
			} else {
				// Left from the first column (index 0, 4, 8, ...) passes focus to inventory slot 6
				// and drops the input event so that control does not also react this frame.
				if (m_SelectedItem % 4 == 0 && delta == -1) {
					mainWindow.SetFocus (GetControl<UIInventoryControl> ());
					GetControl<UIInventoryControl> ().OnSwitchFocus (6);
					GameController.instance.inputService.DropEvent ();
				} else {
					m_SelectedItem += delta;

					// Wrapping uses the grid count: with 16 entries, 14 + 4 = 18 becomes 2, and 1
					// - 4 = -3 becomes 13.
					while (m_SelectedItem >= currentGrid.Count) {
						m_SelectedItem -= currentGrid.Count;
					}

					while (m_SelectedItem < 0) {
						m_SelectedItem += currentGrid.Count;
					}
				}
			}				

			if (isFocus) {
				UIDragCursor cursor = GetControl<UIDragCursor> ();
				for (int i = 0; i < mSlots.Length; ++i) {		
					mSlots [i].SetFocus (i == m_SelectedItem);

					if (i == m_SelectedItem && cursor.IsVisible ()) {
						// The drag cursor follows the selection, offset from the slot position by
						// half the slot width on both axes.
						cursor.transform.position = mSlotTransforms [i].position + (Vector3)(mSlots [i].GetComponent<RectTransform> ().sizeDelta.x / 2 * Vector2.one);
					}
				}
			}

			if (!mSlots [m_SelectedItem].IsEmpty ()) {
				SetInfo (mSlots [m_SelectedItem].GetItem());
			} else {
				SetInfo (null);
			}
		}

		public void UpdateContextButtons ()
		{
			// A focused gamepad shows take-all and close labels without callbacks, a mouse gets a
			// clickable take-all button, and an unfocused gamepad gets an empty panel.
			if (isFocus && GameController.instance.inputService.IsGamepad ()) {
				 SetupContextButtons (new string[]{ "1", "2" }, new string[]{ "_MENU_TAKEALL", "_MENU_CLOSE"});
			} else {
				if (!GameController.instance.inputService.IsGamepad ()) {
					SetupContextButtons (new string[]{ "1" }
					, new string[]{ "_MENU_TAKEALL" }
					, new UIContextButtonPanel.ContextButtonDelegate[]{ TakeAll });
				} else {
					SetupContextButtons (new string[]{ }, new string[]{ });
				}
			}
		}

		private void ProcessSlotMenu (int slotIndex)
		{
			if (mSlots [slotIndex].IsEmpty ()) {
				return;
			}		

			UIDropDownMenu popup = GetControl<UIDropDownMenu> ();

			popup.transform.position = mSlotTransforms [slotIndex].position;

			Item item = mSlots [slotIndex].GetItem ();

			List<UIPopupAction> popupActions = new List<UIPopupAction> ();

			// Each Insert(0) puts its action at the front, so the menu lists Equip, then Take,
			// then Drop; quest items get no Drop.
			if (!item.IsQuest()) {
				popupActions.Insert (0, new UIDelegatePopupAction ("_MENU_DROP", delegate() {
					DropItem(item);
					currentGrid.SetItemWithEvent (slotIndex, Item.GetEmpty ());
				}));
			}

			popupActions.Insert (0, new UIDelegatePopupAction ("_MENU_TAKE", delegate() {				
				GameController.Service<InventoryService>().AddItem (mSlots [slotIndex].GetItem (), "inventory");
				currentGrid.SetItemWithEvent (slotIndex, Item.GetEmpty ());
			}));

			if (CanEquip (mSlots [slotIndex].GetItem ())) {
				popupActions.Insert (0, new UIDelegatePopupAction ("_MENU_EQUIP", delegate() {
					GetControl<UIEquipmentControl>().Equip (mSlots [slotIndex].GetItem ());
					currentGrid.SetItemWithEvent (slotIndex, Item.GetEmpty ());
				}));
	        }

	        // An item's "require" config entry names a class that is loaded and built from the
	        // current character and the item name. If it implements IInventoryAction, it may edit
	        // the action list before the menu opens.
	        string actionName = ConfigDatabase.instance.GetTable("items").GetString(item.Name, "require", "");
	        if (!string.IsNullOrEmpty(actionName)) {
	            var actionClass = CodeLoader.instance.LoadClass(actionName);
	            if (actionClass != null) {
	                var action = System.Activator.CreateInstance(actionClass, new object[] { GameController.instance.playerEntity.GetCurrentCharacter(), item.Name }) as IInventoryAction;
	                if (action != null) {
	                    action.ProcessPopupActions(mSlots[slotIndex], popupActions, true);
	                }
	            }
	        }

			popup.Setup (mSlots [slotIndex].GetItem ().GetTextName(), popupActions.ToArray (), this);
		}

		public void DropItem (Item item)
		{
			CharacterEntity current = GameController.instance.playerEntity.GetCurrentCharacter ();

			// The item is dropped at the character's position, raised by its height, and facing
			// its forward direction.
			gameObject.DropItem (item.Name, item.Count, item.data, current.transform.position + Vector3.up * current.height, current, current.transform.forward);
		}
			
		private void ProcessSlotClick (int slotIndex)
		{
			UIDragCursor cursor = GetControl<UIDragCursor> ();

			if (cursor.IsVisible ()) {		
				AudioHelper.PostEvent ("Play_ItemChose");				

				if (isLocked) {
					return;
				}

				// Quest items cannot be placed in the chest; the drag is cancelled so the item
				// goes back to where it came from.
				if (cursor.GetItem ().IsQuest()) {
					CancelDrag ();
					return;
				}

				if (mSlots [slotIndex].IsEmpty ()) {
					currentGrid.SetItemWithEvent (slotIndex, cursor.GetItem ());
					cursor.Hide ();
				} else {
					// Items with different names swap: the slot gets the cursor's item and the
					// cursor picks up the old item, with this slot recorded as its origin.
					if (mSlots [slotIndex].GetItem ().Name != cursor.GetItem ().Name) {
						Item oldItem = mSlots [slotIndex].GetItem ();
						currentGrid.SetItemWithEvent (slotIndex, cursor.GetItem ());
						cursor.Show (oldItem, transform.name, slotIndex);
						if (GameController.instance.inputService.IsGamepad ()) MoveSelected (0);
					} else {
						Item cursor_item = cursor.GetItem ();
						Item slot_item = mSlots [slotIndex].GetItem ();						
						// Same-name items merge up to the stack limit. With Stack 20, a slot of 15
						// and a cursor of 8, needSlots is 5 < 8, so the slot becomes 20 and the
						// cursor keeps 3. With a cursor of 4, the slot becomes 19 and the cursor
						// hides.
						int needSlots = cursor_item.Stack - slot_item.Count;						
						if (needSlots >= cursor_item.Count) {
							currentGrid.SetItemWithEvent (slotIndex, new Item (slot_item.Name, slot_item.Count + cursor_item.Count, slot_item.data));
							cursor.Hide ();
						} else {
							int newSlotCursorCount = cursor_item.Count - needSlots;

							currentGrid.SetItemWithEvent (slotIndex, new Item (slot_item.Name, slot_item.Count + needSlots, slot_item.data));
							cursor.Show (new Item (cursor_item.Name, newSlotCursorCount, cursor_item.data), transform.name, slotIndex);
							if (GameController.instance.inputService.IsGamepad ()) MoveSelected (0);
						}						
					} 
				}				
			} else {
				// Without a drag, clicking a filled slot moves its item straight into "inventory".
				if (!mSlots [slotIndex].IsEmpty ()) {
					AudioHelper.PostEvent ("Play_ItemChose");

					GameController.Service<InventoryService>().AddItem (mSlots [slotIndex].GetItem (), "inventory");
					currentGrid.SetItemWithEvent (slotIndex, Item.GetEmpty ());
				}
			}
		}			

		private int GetSlotIndexUnderCursor ()
		{
			PointerEventData eventData = new PointerEventData (EventSystem.current);
			eventData.position = Input.mousePosition;
			List<RaycastResult> results = new List<RaycastResult> ();
			EventSystem.current.RaycastAll (eventData, results);
			 
			for (int i = 0; i < results.Count; ++i) {
				// Only a hit on a slot transform itself counts; hits on a slot's child objects do
				// not match.
				int tabIndex = System.Array.IndexOf (mSlotTransforms, results [i].gameObject.transform);							
				if (tabIndex > -1) {
					return tabIndex;
				}
			}
			return -1;
		}

		private CharacterEntity GetCurrentCharacter ()
		{
			return GetControl<UIMechSelectorControl> ().GetCurrentCharacter();
		}

		private bool CanEquip (Item item)
		{
            // Only weapon or shooting_weapon items whose SubTag equals the current character's
            // "weaponTag" config value can be equipped.
            return (item.Tag == "weapon" || item.Tag == "shooting_weapon") && item.SubTag == GetCurrentCharacter().config.GetString("weaponTag", "");
		}

		public void OnSwitchFocus ()
		{
			// Setting 0 first makes MoveSelected(0) keep slot 0 instead of resetting from -1, and
			// just refreshes highlight and info.
			m_SelectedItem = 0;
			MoveSelected (0);
		}

		public override void SetFocus (bool flag)
		{
			base.SetFocus (flag);

			if (flag && GameController.instance.inputService.IsGamepad ()) {
				GetControl<UIContextButtonPanel> ("content-buttons").Reset ();
			}

			// Losing focus clears every slot highlight; gaining focus with a gamepad resets the
			// button panel and highlights the current slot.
			if (!flag) {				
				for (int i = 0; i < mSlots.Length; ++i) {					
					SetFocus (i, false);
				}
			} else if (GameController.instance.inputService.IsGamepad ()) {
				if (GameController.instance.inputService.IsGamepad ()) {					
					MoveSelected (0);
				}
			}

			UpdateContextButtons ();
		}

		public void SetFocus (int slotId, bool flag)
		{
			mSlots [slotId].SetFocus (flag);
		}

		public void SetupContextButtons (string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks = null)
		{
			UIContextButtonPanel cbp = GetControl<UIContextButtonPanel> ("chest-window/content-buttons");
			
			if (cbp != null) {
				
				cbp.SetupButtons (buttons, labels, callbacks);
			}
		}

		public void SetInfo (SydaVio.Extensions.Components.Inventory.Item item)
		{
			GetControl<SydaVio.Main.UI.UISystem.HeroWindow.UIContextMenuPanel> ("inventory-contents/right/info-panel").SetInfo (item, false, false);
		}

		public void ProcessMouseTooltip ()
		{
			// Over a slot, the info panel shows its item or clears; off the slots it clears only
			// when IsCursorOutOfControl returns false.
			int slotIndex = GetSlotIndexUnderCursor ();

			if (slotIndex > -1) {
				if (!mSlots [slotIndex].IsEmpty ()) {					
					SetInfo (mSlots [slotIndex].GetItem());
				} else {
					SetInfo (null);
				}
			}

			if (slotIndex == -1 && !IsCursorOutOfControl()) {
				SetInfo (null);
			}
		}
	}
}
