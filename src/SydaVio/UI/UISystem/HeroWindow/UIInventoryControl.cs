/*
 * Runs the hero window's inventory grid: each child of this object becomes a UISlot, filled from
 * the InventoryService grid whose key equals this object's name. Slots are then kept in step with
 * global events for slot changes, weapon data changes and mech selector changes. Mouse clicks and
 * gamepad input pick up, place, swap and merge stacks through the shared UIDragCursor, open a
 * per-item popup menu, or hand items to the sibling equipment, chest, forge and exchange controls.
 * Which actions are offered depends on which of those siblings is active. All slot writes go
 * through the inventory service rather than straight to the slots, and the slots are refreshed by
 * the INVENTORY_SLOT_CHANGED event that follows.
 */
namespace SydaVio.UI.UISystem.HeroWindow
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using SydaVio.Core;
    using SydaVio.Services;
    using SydaVio.UI.UISystem.MechWindow;
    using SydaVio.Extensions;
    using SydaVio.Extensions.Components.Inventory;
    using SydaVio.Main.Helpers;
    using SydaVio.Main.DownPanel;
    using SydaVio.Main.UI.UISystem.HeroWindow;
    using SydaVio.UI.Inventory;
    using SydaVio.Entities.Player;
    using SydaVio.Entities.Drop;
    using SydaVio.Services.Money;
    using SydaVio.UI.UISystem.Base;
    using SydaVio.Main.Services;

    class UIInventoryControl : UIControl {
        
        /// <summary>
        /// Root transform of each slot, indexed like mSlots. Used to find the slot under the mouse
        /// and to place the drag cursor and drop-down menu.
        /// </summary>
        private Transform [] mSlotTransforms;
        private UISlot [] mSlots;

        /// <summary>
        /// Gamepad selection as an index into mSlots, or -1 when nothing is selected. Any mouse
        /// click resets it to -1.
        /// </summary>
        private int m_SelectedItem = -1;

        /// <summary>
        /// Builds the slot arrays from the children in sibling order, so slot i is always child i.
        /// Code that passes GetSiblingIndex() to the inventory service relies on this.
        /// </summary>
        public override void Awake() {
            base.Awake();
            mSlotTransforms = new Transform[transform.childCount];
            mSlots = new UISlot[transform.childCount];

            for (int i = 0; i < transform.childCount; i++) {
                mSlotTransforms[i] = transform.GetChild(i);
                mSlots[i] = mSlotTransforms[i].gameObject.AddComponent<UISlot>();
                // Every slot records this object's name as its container, the same key used for
                // the service grid and for the drag cursor's origin.
                mSlots[i].container = transform.name;
            }

            InventoryService service = GameController.Service<InventoryService>();
            // Only the grid whose key matches this object's name is loaded. Entries with a null
            // item or a count of 0 leave the slot unset.
            foreach (KeyValuePair<string, InventoryGrid> pair in service.grids) {
                if (pair.Key == transform.name) {
                    Item [] items = pair.Value.GetItems();
                    for (int i = 0; i < items.Length; i++) {
                        if (items[i] != null && items[i].Count > 0) {
                            mSlots[i].SetItem(items[i]);
                        }
                    }
                    break;
                }
            }

            // These handlers stay attached for the object's lifetime and assume Awake has already
            // built mSlots.
            GlobalEvents.AttachToEvent("INVENTORY_SLOT_CHANGED", OnInventoryChanged);
            GlobalEvents.AttachToEvent("EVENT_MECH_SELECTOR_CHANGED", OnMechSelectorChanged);
            GlobalEvents.AttachToEvent("EVENT_MECH_WEAPON_CHANGED", OnWeaponDataChanged);
        }

        /// <summary>
        /// Event payload is [weapon name, Hashtable of data, component name]. Only payloads for the
        /// "inventory" component are applied here.
        /// </summary>
        private void OnWeaponDataChanged(string eventName, object[] objects)
        {
            string weaponName = objects[0] as string;
            Hashtable data = objects[1] as Hashtable;
            string component = objects[2] as string;

            if (component != "inventory")
                return;

            if (data != null && weaponName != null)
            {
                for (int i = 0; i < mSlots.Length; ++i)
                {
                    // Matching takes both the item name and the "guid" entry, so two copies of the
                    // same weapon are told apart. Only the copy whose guid equals the incoming one
                    // receives the new data.
                    if (mSlots[i].GetItem() != null && mSlots[i].GetItem().Name == weaponName)
                    {
                        if (data.ContainsKey("guid"))
                        {
                            if (object.Equals(data["guid"], mSlots[i].GetItem().data["guid"]))
                            {
                                // The incoming table is cloned so that later changes by the sender
                                // don't reach the stored item. SetItem is then called again with
                                // the same item so the slot redraws with the new data.
                                mSlots[i].GetItem().data = (Hashtable)data.Clone();
                                mSlots[i].SetItem(mSlots[i].GetItem());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The highlight colors depend on the selected character's weapon tag, so switching mechs
        /// recolors every slot.
        /// </summary>
        private void OnMechSelectorChanged(string event_name, object[] param) {
            UpdateColors();
        }

        /// <summary>
        /// Payload is [container name, slot index, item]. Events for other containers are ignored
        /// for slot updates, but colors are recomputed on every event.
        /// </summary>
        public void OnInventoryChanged(string event_name, object[] param) {
            string container = (string)param[0];
            if (transform.name == container) {
                int index = (int) (param[1]);
                Item item = (Item) (param[2]);
                mSlots[index].SetItem(item);
            }

            UpdateColors();
        }

        /// <summary>
        /// Empty slots are white. Items the current character can equip are tinted: orange (1, 0.4,
        /// 0) for "shooting_weapon" and red for the other equippable tag. Any other item uses its
        /// own color.
        /// </summary>
        public void UpdateColors() {
            for (int i = 0; i < mSlots.Length; i++) {
                if (!mSlots[i].IsEmpty()) {
                    if (CanEquip(mSlots[i].GetItem())) {
                        if (mSlots[i].GetItem().Tag == "shooting_weapon") {
                            mSlots[i].SetColor(new Color(1, 0.4f, 0, 1));
                        } else {
                            mSlots[i].SetColor(Color.red);
                        }
                    }else{
                        mSlots[i].SetColor(mSlots[i].GetItem().GetColor());
                    }
                } else {
                    mSlots[i].SetColor(Color.white);
                }
            }
        }

        public void Update() {
            // While the drop-down menu is open, all input here is ignored, so clicks reach the
            // menu and not the slots behind it.
            if (GetControl<UIDropDownMenu>().isActiveAndEnabled) return;

            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                // Any mouse click clears the gamepad highlight, so mouse and gamepad selection
                // never show at the same time.
                m_SelectedItem = -1;
                for (int i = 0; i < mSlots.Length; ++i)
                {
                    mSlots[i].SetFocus(false);
                }
            }

            // Mouse hover only drives the info panel when not on a gamepad, where the info follows
            // MoveSelected instead.
            if (!GameController.instance.inputService.IsGamepad()) ProcessMouseTooltip();

            if (Input.GetMouseButtonDown(0)) {
                int slotIndex = GetSlotIndexUnderCursor();
                if (slotIndex > -1)
                {
                    ProcessSlotClick(slotIndex);
                }

                // A left click outside the main window, the chest and the forge while dragging
                // puts the dragged item into the world. Quest items are never dropped this way and
                // stay on the cursor.
                if (mainWindow.IsCursorOutOfControl() && GetControl<UIChestControl>().IsCursorOutOfControl()
                    && GetControl<UIForgeControl>().IsCursorOutOfControl())
                {
                    UIDragCursor cursor = GetControl<UIDragCursor>();
                    if (cursor.IsVisible() && !cursor.GetItem().IsQuest())
                    {
                        DropItem(cursor.GetItem());
                        cursor.Hide();
                    }
                }
            }

            if (Input.GetMouseButtonDown(1))
            {
                int slotIndex = GetSlotIndexUnderCursor();
                if (slotIndex > -1) {
                    ProcessSlotMenu(slotIndex);
                }
            }

            // Gamepad handling runs only while this control holds focus. The grid is 7 slots wide,
            // so up and down move by 7.
            if (isFocus) {

                if (GameController.instance.inputService.DPadLeftWasPressed("herowindow"))
                {
                    AudioHelper.PostEvent("Play_MenuPressButton");
                    MoveSelected(-1);
                }
                if (GameController.instance.inputService.DPadRightWasPressed("herowindow"))
                {
                    AudioHelper.PostEvent("Play_MenuPressButton");
                    MoveSelected(1);
                }
                if (GameController.instance.inputService.DPadDawnWasPressed("herowindow"))
                {
                    AudioHelper.PostEvent("Play_MenuPressButton");
                    MoveSelected(7);
                }
                if (GameController.instance.inputService.DPadUpWasPressed("herowindow"))
                {
                    AudioHelper.PostEvent("Play_MenuPressButton");
                    MoveSelected(-7);
                }

                if (!IsExchangeMode())
                {
                    // Outside exchange mode, the left button acts like a left click, the bottom
                    // button returns any drag before opening the menu, and the top button opens
                    // the mech info window for the current character.
                    if (GameController.instance.inputService.LeftButtonWasPressed("herowindow") && m_SelectedItem > -1)
                    {
                        ProcessSlotClick(m_SelectedItem);
                    }
                    if (GameController.instance.inputService.BottomButtonWasPressed("herowindow") && m_SelectedItem > -1)
                    {
                        CancelDrag();
                        ProcessSlotMenu(m_SelectedItem);
                    }
                    if (GameController.instance.inputService.TopButtonWasPressed("herowindow") && !GetControl<UIDragCursor>().IsVisible()) {
                        GameController.Service<UIWindowServices>().GetWindow<UIMechWindow>().SetActive(true);
                        CharacterEntity current = GetControl<UIMechSelectorControl>().GetCurrentCharacter();
                        GameController.Service<UIWindowServices>().GetWindow<UIMechWindow>().Setup(
                            current.config.GetString("helpwindow", ""),
                            current.config.GetString("helptitle", ""));
                    }
                }
                else
                {
                    // In exchange mode the same buttons sell instead: left sells one unit, top
                    // sells the whole stack.
                    if (GameController.instance.inputService.LeftButtonWasPressed("herowindow") && m_SelectedItem > -1)
                    {
                        SellOne();
                    }
                    if (GameController.instance.inputService.BottomButtonWasPressed("herowindow") && m_SelectedItem > -1)
                    {
                        CancelDrag();
                        ProcessSlotMenu(m_SelectedItem);
                    }
                    if (GameController.instance.inputService.TopButtonWasPressed("herowindow") && !GetControl<UIDragCursor>().IsVisible())
                    {
                        SellAll();
                    }
                }

                // The right button goes through Close, which cancels a drag first and only closes
                // the window on a later press.
                if (GameController.instance.inputService.RightButtonWasPressed("herowindow")) {
                    Close();
                }
            }
        }

        /// <summary>
        /// Context-button callback doing the same as the gamepad top button outside exchange mode:
        /// while nothing is dragged, it opens the mech window set up with the character's
        /// "helpwindow" and "helptitle" config strings.
        /// </summary>
        public void BuildCamp() {
            if (!GetControl<UIDragCursor>().IsVisible()) {
                GameController.Service<UIWindowServices>().GetWindow<UIMechWindow>().SetActive(true);
                CharacterEntity current = GetControl<UIMechSelectorControl>().GetCurrentCharacter();
                GameController.Service<UIWindowServices>().GetWindow<UIMechWindow>().Setup(
                    current.config.GetString("helpwindow", ""),
                    current.config.GetString("helptitle", ""));
            }
        }

        /// <summary>
        /// When an item is being dragged, the first close returns the drag instead of hiding the
        /// window.
        /// </summary>
        public void Close() {
            AudioHelper.PostEvent("Play_CloseWindow");
            UIDragCursor cursor = GetControl<UIDragCursor>();
            if (cursor.IsVisible()) {
                CancelDrag();
            } else {
                mainWindow.SetActive(false);
            }
        }

        /// <summary>
        /// Returns a dragged item to where it came from. If the drag started here and the origin
        /// slot is still empty, ProcessSlotClick puts the item back there. If that slot has been
        /// filled meanwhile, the item is dropped into the world instead.
        /// </summary>
        public void CancelDrag(bool onlyForMe = false) {
            UIDragCursor cursor = GetControl<UIDragCursor>();

            if (cursor.container == transform.name && cursor.IsVisible()) {
                if (!mSlots[cursor.index].IsEmpty()) {
                    DropItem(cursor.GetItem());
                    cursor.Hide();
                } else {
                    ProcessSlotClick (cursor.index);
                }
            } else if (!onlyForMe) {
                GetControl<UIEquipmentControl>().CancelDrag(true);
                GetControl<UIChestControl>().CancelDrag(true);
                GetControl<UIForgeControl>().CancelDrag(true);
            }
        }

        /// <summary>
        /// Moves the gamepad selection by delta over the 7 x 8 grid of 56 slots, crossing to a
        /// neighbouring control at the grid's left or right edge. A delta of 0 only refreshes
        /// highlight, cursor position and info.
        /// </summary>
        private void MoveSelected(int delta) {
            // With no selection, any move selects slot 0 first.
            if (m_SelectedItem < 0) {
                m_SelectedItem = 0;
            } else {

                // Moving left from the first column hands focus to the equipment control, but only
                // when the character's class value is above 1. The selection index is kept, so
                // returning lands on the same slot.
                if (m_SelectedItem % 7 == 0 && delta == -1 && GetControl<UIMechSelectorControl>().GetCurrentCharacter().characterClass > 1) {
                    UIDragCursor dragCursor = GetControl<UIDragCursor>();
                    mainWindow.SetFocus(GetControl<UIEquipmentControl>());
                    GetControl<UIEquipmentControl>().OnSwitchFocus();
                    GameController.instance.inputService.DropEvent();
                } else if (m_SelectedItem % 7 == 6 && delta == 1 && IsChestMode() && (CanMoveToChest() || !GetControl<UIDragCursor>().IsVisible())) {
                    mainWindow.SetFocus(GetControl<UIChestControl>());
                    GetControl<UIChestControl>().OnSwitchFocus();
                    GameController.instance.inputService.DropEvent();
                } else if (m_SelectedItem % 7 == 6 && delta == 1 && IsForgeMode())
                {
                    mainWindow.SetFocus(GetControl<UIForgeControl>());
                    GetControl<UIForgeControl>().OnSwitchFocus();
                    GameController.instance.inputService.DropEvent();
                }
                else if (m_SelectedItem % 7 == 6 && delta == 1 && IsExchangeMode())
                {
                    mainWindow.SetFocus(GetControl<UIExchangeControl>());
                    GetControl<UIExchangeControl>().OnSwitchFocus();
                    GameController.instance.inputService.DropEvent();
                } else {
                    // Otherwise the index wraps around the 56 slots. For example, slot 3 moved up
                    // by -7 gives -4, which becomes 52; slot 52 moved down by 7 gives 59, which
                    // becomes 3.
                    m_SelectedItem += delta;

                    while (m_SelectedItem >= 8 * 7) {
                        m_SelectedItem -= 8 * 7;
                    }
                    while (m_SelectedItem < 0) {
                        m_SelectedItem += 8 * 7;
                    }
                }
            }

            if (isFocus) {
                UIDragCursor dragCursor = GetControl<UIDragCursor>();
                for (int i = 0; i < mSlots.Length; i++) {
                    mSlots[i].SetFocus(i == m_SelectedItem);
                    if (i == m_SelectedItem && dragCursor.IsVisible()) {
                        // The drag cursor follows the selected slot, offset by half the slot's
                        // width on both axes.
                        dragCursor.transform.position = mSlotTransforms[i].position + 
                            (Vector3)(mSlots[i].GetComponent<RectTransform>().sizeDelta.x / 2 * Vector2.one);
                    }
                }
                UpdateContextButtons();
            }

            // After a move to another control, the index is unchanged, so the info panel still
            // shows this slot's item.
            if (!mSlots[m_SelectedItem].IsEmpty()) {
                if (IsExchangeMode()) {
                    SetInfo(mSlots[m_SelectedItem].GetItem(), true);
                } else {
                    SetInfo(mSlots[m_SelectedItem].GetItem(), false);
                }
            } else {
                SetInfo(null, false);
            }
        }

        /// <summary>
        /// Chooses the button hints for the context panel. Without exchange mode on a gamepad, the
        /// set depends on whether the selected slot is filled and whether something is dragged, and
        /// with no selection nothing is set. With the mouse only mech info and close are shown,
        /// wired to BuildCamp and Close.
        /// </summary>
        public void UpdateContextButtons() {
            if (!IsExchangeMode())
            {
                if (GameController.instance.inputService.IsGamepad())
                {

                    UIDragCursor cursor = GetControl<UIDragCursor>();
                    if (m_SelectedItem > -1)
                    {
                        if (!mSlots[m_SelectedItem].IsEmpty())
                        {
                            if (cursor.IsVisible())
                            {
                                string[] _buttonsModTakes = new string[] { "dpad", "4", "2" };
                                string[] _labelsModTakes = new string[] { "_MENU_NAVIGATION", "_MENU_DROP", "_MENU_CANCEL" };
                                SetupContextButtons(_buttonsModTakes, _labelsModTakes);
                            }
                            else
                            {
                                string[] _buttonsModTakes = new string[] { "1", "dpad", "3", "4", "2" };
                                string[] _labelsModTakes = new string[] { "_MENU_MECH_INFO", "_MENU_NAVIGATION", 
                                    "_MENU_MENU", "_MENU_DRAG", "_MENU_CLOSE" };
                                SetupContextButtons(_buttonsModTakes, _labelsModTakes);
                            }
                        }
                        else
                        {
                            if (cursor.IsVisible())
                            {
                                string[] _buttonsModTakes = new string[] { "dpad", "4", "2" };
                                string[] _labelsModTakes = new string[] { "_MENU_NAVIGATION", "_MENU_DROP", "_MENU_CANCEL" };
                                SetupContextButtons(_buttonsModTakes, _labelsModTakes);
                            }
                            else
                            {
                                string[] _buttonsModTakes = new string[] { "1", "dpad", "2" };
                                string[] _labelsModTakes = new string[] { "_MENU_MECH_INFO", "_MENU_NAVIGATION", "_MENU_CLOSE" };
                                SetupContextButtons(_buttonsModTakes, _labelsModTakes);
                            }
                        }
                    }
                }
                else
                {
                    SetupContextButtons(new string[] { "1", "2" }, new string[] { "_MENU_MECH_INFO", "_MENU_CLOSE" },
                        new UIContextButtonPanel.ContextButtonDelegate[] { BuildCamp, Close});
                }
            }
            else
            {
                // In exchange mode the sell buttons appear only for a focused gamepad selection
                // holding a non-quest item while the trader has a free place. In every other case
                // only close is offered.
                if (GameController.instance.inputService.IsGamepad() && isFocus)
                {
                    bool none = false;
                    if (m_SelectedItem > -1)
                    {
                        if (!mSlots[m_SelectedItem].IsEmpty())
                        {
                            if (GetControl<UIExchangeControl>().HasEmptyPlace() && !mSlots[m_SelectedItem].GetItem().IsQuest())
                            {
                                string[] _buttonsModTakes = new string[] { "4", "1", "2" };
                                string[] _labelsModTakes = new string[] { "_MENU_SELL_ONE", "_MENU_SELL_ALL", "_MENU_CLOSE" };
                                SetupContextButtons(_buttonsModTakes, _labelsModTakes,
                                    new UIContextButtonPanel.ContextButtonDelegate[] { SellOne, SellAll, Close });
                                none = true;
                            }
                        }
                    }

                    if (!none)
                    {
                        SetupContextButtons(new string[] { "2"}, new string[] {"_MENU_CLOSE"},
                            new UIContextButtonPanel.ContextButtonDelegate[] { Close});
                    }
                }
                else {
                    SetupContextButtons(new string[] { "2" }, new string[] { "_MENU_CLOSE" }, 
                        new UIContextButtonPanel.ContextButtonDelegate[] { Close });
                }
            }
        }


        public void SellOne() {
            SellOne(m_SelectedItem);
        }

        /// <summary>
        /// Sells one unit from the slot to the trader and returns true on success. It returns false
        /// without changes for an empty slot, a quest item or a trader with no free place.
        /// </summary>
        public bool SellOne(int slotIndex) {
            if (mSlots[slotIndex].IsEmpty() || !GetControl<UIExchangeControl>().HasEmptyPlace() || mSlots[slotIndex].GetItem().IsQuest()) return false;
            
            Item item = mSlots[slotIndex].GetItem();
            bool flag = false;
            // Price is the item's single sell price times the trader's rate, rounded to the
            // nearest int. For example, a price of 12 at a rate of 0.4 gives 4.8, which becomes 5.
            int money = Mathf.RoundToInt(item.GetSellPrice() * GetControl<UIExchangeControl>().GetSellRateForItem(item));
            if (GetControl<UIExchangeControl>().CanDecrease(money)) {
                // The player gains the money, the trader loses it and receives one unit, and one
                // unit is removed from the slot through the inventory service.
                GameController.Service<MoneyService>().Increase(money);
                GetControl<UIExchangeControl>().DecreaseTraderMoney(money);
                GetControl<UIExchangeControl>().Receive(new Item(item.Name, 1));
                GameController.Service<InventoryService>().RemoveFromSlot(mSlots[slotIndex].container, mSlots[slotIndex].transform.GetSiblingIndex(), 1);
                flag = true;
            } else {
                // If the trader can't pay, their money display is punched and nothing changes.
                GetControl<UITraderMoneyControl>().Punch();
            }

            UpdateContextButtons();
            return flag;
        }

        public void SellAll() {
            SellAll(m_SelectedItem);
        }

        /// <summary>
        /// Sells the whole stack at the full sell price times the trader's rate. It has the same
        /// guards as SellOne and returns true only when the whole stack sold at once.
        /// </summary>
        public bool SellAll(int slotIndex) {
            if (mSlots[slotIndex].IsEmpty() || !GetControl<UIExchangeControl>().HasEmptyPlace() || mSlots[slotIndex].GetItem().IsQuest()) return false;

            Item item = mSlots[slotIndex].GetItem();
            bool flag = false;
            int money = Mathf.RoundToInt(item.GetFullSellPrice() * GetControl<UIExchangeControl>().GetSellRateForItem(item));
            if (GetControl<UIExchangeControl>().CanDecrease(money)) {
                GameController.Service<MoneyService>().Increase(money);
                GetControl<UIExchangeControl>().DecreaseTraderMoney(money);
                GetControl<UIExchangeControl>().Receive(new Item(item.Name, item.Count));
                GameController.Service<InventoryService>().RemoveFromSlot(mSlots[slotIndex].container, mSlots[slotIndex].transform.GetSiblingIndex(), item.Count);
                flag = true;
            } else {
                // If the trader can't pay for the whole stack, units are sold one at a time until
                // SellOne fails, either because the slot is empty or because the trader runs out
                // of money. The method still returns false even when some units sold.
                while (SellOne(slotIndex)) { 
                }
            }

            UpdateContextButtons();
            return flag;
        }

        /// <summary>
        /// Passes the item to the inventory service's "inventory" grid and returns whatever the
        /// service returns.
        /// </summary>
        public Item Receive(Item item) {
            return GameController.Service<InventoryService>().AddItem(item, "inventory");

        }

        /// <summary>
        /// Builds and shows the item's popup menu. Each Insert(0) prepends, so the final order is:
        /// equip, move to forge, move to chest, sell one, sell all, drop, followed by whatever the
        /// popup helpers add.
        /// </summary>
        private void ProcessSlotMenu(int slotIndex) {
            if (mSlots[slotIndex].IsEmpty()) return;

            UIDropDownMenu dropDown = GetControl<UIDropDownMenu>();
            dropDown.transform.position = mSlotTransforms[slotIndex].position;

            Item item = mSlots[slotIndex].GetItem();

            List<UIPopupAction> actions = new List<UIPopupAction>();

            if (!item.IsQuest()) {
                // Drop uses the item captured when the menu was built. The equip, chest and forge
                // actions read the slot again when chosen.
                actions.Insert(0, new UIDelegatePopupAction("_MENU_DROP", () => {
                    DropItem(item);
                    GameController.Service<InventoryService>().grids[transform.name].SetItemWithEvent(slotIndex, Item.GetEmpty());
                }
                ));

                // Sell actions appear only for non-quest items, in exchange mode, while the trader
                // has room.
                if (IsExchangeMode() && GetControl<UIExchangeControl>().HasEmptyPlace()) {
                    actions.Insert(0, new UIDelegatePopupAction("_MENU_SELL_ALL", () => {
                        SellAll(slotIndex);
                    }
                    ));
                    actions.Insert(0, new UIDelegatePopupAction("_MENU_SELL_ONE", () => {
                        SellOne(slotIndex);
                    }
                    ));
                }
            }

            if (IsChestMode() && CanMoveToChest() && !item.IsQuest()) {
                actions.Insert(0, new UIDelegatePopupAction(GetControl<UIChestControl>().move_menu_header, () => {
                    // The chest may accept only part of the stack. Any count it returns is dropped
                    // into the world at the player, and the slot is cleared in both cases.
                    Item remaining = GetControl<UIChestControl>().Receive(mSlots[slotIndex].GetItem());
                    if (remaining.Count > 0) {
                        GameController.Service<DropManager>().DropFromPlayer(remaining);
                    }
                    GameController.Service<InventoryService>().grids[transform.name].SetItemWithEvent(slotIndex, Item.GetEmpty());
                }
                ));
            }

            if (IsForgeMode())
            {
                if (item.IsWeapon())
                {
                    // The forge accepts only weapons. The slot is cleared before the forge
                    // receives the item.
                    actions.Insert(0, new UIDelegatePopupAction("_MENU_MOVE_TO_FORGE", () =>
                    {
                        Item item1 = mSlots[slotIndex].GetItem();
                        GameController.Service<InventoryService>().grids[transform.name].SetItemWithEvent(slotIndex, Item.GetEmpty());
                        GetControl<UIForgeControl>().Receive(item1);
                    }
                    ));
                }
            }

            // Equip is offered only when the item's tag and sub-tag fit the current character, as
            // checked by CanEquip.
            if (CanEquip(mSlots[slotIndex].GetItem())) {
                actions.Insert(0, new UIDelegatePopupAction("_MENU_EQUIP", () => {
                    GetControl<UIEquipmentControl>().Equip(mSlots[slotIndex].GetItem());
                    GameController.Service<InventoryService>().grids[transform.name].SetItemWithEvent(slotIndex, Item.GetEmpty());
                }
                ));
            }

            PopupHelper.PushGadgetAction(mSlots[slotIndex], actions, false);
            PopupHelper.PushWeaponAction(mSlots[slotIndex], actions, false);

            dropDown.Setup(mSlots[slotIndex].GetItem().GetTextName(),
                    actions.ToArray(), 
                this);
        }

        /// <summary>
        /// Spawns the whole stack, with its data, in the world at the current character's position,
        /// raised by the character's height and facing the character's forward direction. The
        /// inventory itself is not changed here.
        /// </summary>
        public void DropItem(Item item) {
            CharacterEntity player = GameController.instance.playerEntity.GetCurrentCharacter();
            gameObject.DropItem(item.Name, item.Count, item.data, 
                player.transform.position + Vector3.up * player.height, player, player.transform.forward);
        }

        /// <summary>
        /// Left-click or gamepad confirm on a slot. In exchange mode it sells one unit. Otherwise
        /// it places, swaps, merges or picks up through the drag cursor.
        /// </summary>
        private void ProcessSlotClick(int slotIndex) {
            if (!IsExchangeMode())
            {
                UIDragCursor cursor = GetControl<UIDragCursor>();
                if (cursor.IsVisible())
                {
                    AudioHelper.PostEvent("Play_ItemChose");
                    // A dragged item tagged "money" is never placed in a slot: its count goes to
                    // the money service, a notification card is shown, and the cursor empties.
                    if (!string.IsNullOrEmpty(cursor.GetItem().GetString("tag")) && cursor.GetItem().GetString("tag") == "money") 
                    {
                        GameController.Service<MoneyService>().Increase(cursor.GetItem().Count);
                        GameController.Service<NotificationService>().ShowCard(TranslationsDataBase.GetString("_NARRATIVE_MONEY_ADDED", true), 
                            TranslationsDataBase.GetString("_MONEY", true), null, NotificationCard.ePriority.URGENT, null);
                        cursor.Hide();
                    }
                    else
                    {
                        if (mSlots[slotIndex].IsEmpty())
                        {
                            GameController.Service<InventoryService>().grids[transform.name].SetItemWithEvent(slotIndex, cursor.GetItem());
                            cursor.Hide();
                        }
                        else
                        {
                            // Different item names swap: the slot takes the dragged item, and the
                            // cursor picks up the old one with this slot as its origin.
                            if (mSlots[slotIndex].GetItem().Name != cursor.GetItem().Name)
                            {
                                Item replacedItem = mSlots[slotIndex].GetItem();
                                GameController.Service<InventoryService>().grids[transform.name].SetItemWithEvent(slotIndex, cursor.GetItem());
                                cursor.Show(replacedItem, transform.name, slotIndex);
                                if (GameController.instance.inputService.IsGamepad())
                                {
                                    MoveSelected(0);
                                }
                            }
                            else
                            {
                                Item cursorItem = cursor.GetItem();
                                Item slotItem = mSlots[slotIndex].GetItem();
                                // Same name merges up to the cursor item's Stack limit. With Stack
                                // 20, a slot of 15 and a cursor of 8, diff is 5: the slot becomes
                                // 20 and 3 stay on the cursor. With a cursor of 4, the slot
                                // becomes 19 and the cursor empties.
                                int diff = cursorItem.Stack - slotItem.Count;
                                if (diff >= cursorItem.Count)
                                {
                                    GameController.Service<InventoryService>().grids[transform.name].SetItemWithEvent(slotIndex,
                                        new Item(slotItem.Name, slotItem.Count + cursorItem.Count, slotItem.data));
                                    cursor.Hide();
                                }
                                else
                                {
                                    int countRemained = cursorItem.Count - diff;
                                    GameController.Service<InventoryService>().grids[transform.name].SetItemWithEvent(slotIndex,
                                        new Item(slotItem.Name, slotItem.Count + diff, slotItem.data));
                                    cursor.Show(new Item(cursorItem.Name, countRemained, cursorItem.data), transform.name, slotIndex);
                                    if (GameController.instance.inputService.IsGamepad())
                                    {
                                        MoveSelected(0);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (!mSlots[slotIndex].IsEmpty())
                    {
                        AudioHelper.PostEvent("Play_ItemChose");
                        // Picking up takes the whole stack, or half of it rounded down with
                        // LeftShift held, but at least 1. A stack of 5 gives 2 on the cursor and
                        // leaves 3 in the slot.
                        int count = mSlots[slotIndex].GetItem().Count;
                        if (Input.GetKey(KeyCode.LeftShift))
                        { //half
                            count /= 2;
                            if (count < 1) count = 1;
                        }
                        Item removed = mSlots[slotIndex].GetItem();
                        mSlots[slotIndex].SetEnabledProgressBar(false);
                        int diff = removed.Count - count;
                        // The cursor is shown before the slot is rewritten. The slot keeps the
                        // remainder, which is a count of 0 when the whole stack was taken.
                        cursor.Show(new Item(removed.Name, count, removed.data), transform.name, slotIndex);
                        if (GameController.instance.inputService.IsGamepad())
                        {
                            MoveSelected(0);
                        }
                        GameController.Service<InventoryService>().grids[transform.name].SetItemWithEvent(slotIndex,
                            new Item(removed.Name, diff, removed.data));
                    }
                }
            }
            else
            {
                SellOne(slotIndex);
            }

            UpdateContextButtons();
        }

        /// <summary>
        /// Raycasts all UI under the mouse and returns the first hit that is itself a slot root, or
        /// -1 if there is none. Hits on a slot's child objects don't match, because IndexOf
        /// compares exact transforms.
        /// </summary>
        private int GetSlotIndexUnderCursor() {
            PointerEventData pointerData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            for (int i = 0; i < results.Count; i++) {
                int index = Array.IndexOf(mSlotTransforms, results[i].gameObject.transform);
                if (index > -1) {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Looks up the mech selector by an explicit window path instead of the unqualified
        /// GetControl used elsewhere in this class.
        /// </summary>
        private CharacterEntity GetCurrentCharacter() {
            return GetControl<UIMechSelectorControl>("inventory-window", "inventory-contents/left/mech-selector").GetCurrentCharacter();
        }

        /// <summary>
        /// An item is equippable when its tag is "weapon" or "shooting_weapon" and its sub-tag
        /// equals the current character's "weaponTag" config string.
        /// </summary>
        private bool CanEquip(Item item) {
            return (item.Tag == "weapon" || item.Tag == "shooting_weapon") && item.SubTag == GetCurrentCharacter().config.GetString("weaponTag", ""); 
        }

        /// <summary>
        /// Called when focus arrives from a neighbouring control. With the default of -1,
        /// MoveSelected(0) selects slot 0.
        /// </summary>
        public void OnSwitchFocus(int select = -1) {
            m_SelectedItem = select; 
            MoveSelected(0);
        }

        /// <summary>
        /// Gaining focus resets the chest window's button panel on a gamepad and rebuilds the
        /// hints. Losing focus removes every slot's highlight.
        /// </summary>
        public override void SetFocus(bool flag) {
            base.SetFocus(flag);

            if (flag) {
                UIContextButtonPanel panel = GetControl<UIContextButtonPanel>("chest-window/content-buttons");
                if (panel != null && GameController.instance.inputService.IsGamepad())
                {
                    panel.Reset();
                }
                UpdateContextButtons();
            }

            if (!flag) {
                for (int i = 0; i < mSlots.Length; i++) {
                    SetFocus(i, false);
                }
            } else {
                if (GameController.instance.inputService.IsGamepad())
                {
                    MoveSelected(0);
                }
            }
        }

        /// <summary>
        /// Sets or clears the highlight of one slot. The index is not range-checked.
        /// </summary>
        public void SetFocus(int slotId, bool flag) {
            mSlots[slotId].SetFocus(flag);
        }

        /// <summary>
        /// Callbacks are optional, and the gamepad hints pass none.
        /// </summary>
        public void SetupContextButtons(string[] buttons, string[] labels,
    UIContextButtonPanel.ContextButtonDelegate[] callbacks = null)
        {
            GetControl<UIContextButtonPanel>("content-buttons").SetupButtons(buttons, labels, callbacks);
        }

        /// <summary>
        /// The exchange flag is passed to both matching parameters of the info panel's SetInfo.
        /// </summary>
        public void SetInfo(Item item, bool exchangeMode = false) {
            GetControl<UIContextMenuPanel>("inventory-contents/right/info-panel").SetInfo(item, exchangeMode, exchangeMode);
        }

        /// <summary>
        /// Hovering a slot shows its item, or clears the panel for an empty slot. Off any slot, the
        /// panel is cleared only while the mouse is still within this control, so other controls
        /// can fill it meanwhile.
        /// </summary>
        public void ProcessMouseTooltip() {
            int slotIndex = GetSlotIndexUnderCursor();
            if (slotIndex > -1)
            {
                if (!mSlots[slotIndex].IsEmpty())
                {
                    if (IsExchangeMode())
                    {
                        SetInfo(mSlots[slotIndex].GetItem(), true);
                    }
                    else
                    {
                        SetInfo(mSlots[slotIndex].GetItem(), false);
                    }
                }
                else
                {
                    SetInfo(null, false);
                }
            }
            if (slotIndex == -1 && !IsCursorOutOfControl()) {
                SetInfo(null, false);
            }
        }

        /// <summary>
        /// With the mouse the button hints are set here. On a gamepad they are set when focus
        /// arrives.
        /// </summary>
        public void OnActivateTab() {
            if (!GameController.instance.inputService.IsGamepad())
            {
                UpdateContextButtons();
            }

            mainWindow.SetFocus(this);
        }

        /// <summary>
        /// Leaving the tab returns any dragged item so it is not left on the cursor.
        /// </summary>
        public void OnDeactivateTab() {
            UIDragCursor cursor = GetControl<UIDragCursor>();
            if (cursor.IsVisible()) {
                CancelDrag();
            }
        }

        /// <summary>
        /// The exchange, chest and forge modes are derived only from whether the matching sibling
        /// control's object is active.
        /// </summary>
        public bool IsExchangeMode()
        {
            return GetControl<UIExchangeControl>().gameObject.activeSelf;
        }

        public bool IsChestMode() {
            return GetControl<UIChestControl>().gameObject.activeSelf;
        }

        /// <summary>
        /// Moving to the chest needs the chest open and not locked.
        /// </summary>
        public bool CanMoveToChest() {
            return IsChestMode() && !GetControl<UIChestControl>().isLocked;
        }

        public bool IsForgeMode()
        {
            return GetControl<UIForgeControl>().gameObject.activeSelf;
        }
    }
}
