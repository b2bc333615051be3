/*
 * Runs a forge panel with a single slot. A weapon placed there can be rerolled, for crystals, into
 * another quality variant of the same item. Items arrive from the shared drag cursor or through
 * Receive, and they return to the inventory when taken out, replaced or when the component is
 * disabled. After each change MoveSelected(0) refreshes the info panel, context buttons and price,
 * and an inventory event keeps the price in step with the crystal count. Gamepad input is read
 * only while this control has focus; mouse clicks and hovering use UI raycasts.
 */
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;

namespace SydaVio.UI.UISystem.HeroWindow
{
	using Helpers;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
    using SydaVio.Extensions;
    using SydaVio.UI.UISystem.Base;
    using SydaVio.Entities.Player;
    using SydaVio.Main.Helpers;
    using SydaVio.Main.UI.UISystem.HeroWindow;

	class UIForgeControl : UIControl
	{
        private UISlot currentSlot;
        private Transform currentSlotTransform;
	    private Text priceText;
	    private Image priceImage;

		public override void Awake()
		{
			base.Awake();
            
			var forge = this.transform.Find("forge");
		    // The forge's first child becomes the only slot, and its container is set to the forge
		    // object's name.
		    currentSlotTransform = forge.GetChild(0);
            currentSlot = currentSlotTransform.gameObject.AddComponent<UISlot>();
            currentSlot.container = forge.name;
		    // Stays hidden until Setup opens it.
		    SetActive(false);

            // Recomputes the price whenever an inventory slot changes, so the crystal count and
            // its colour stay current.
            GlobalEvents.AttachToEvent("INVENTORY_SLOT_CHANGED", OnInventoryChanged);
		    this.transform.FindChild("Panel/text").GetComponent<Text>().text = T._("_MENU_FORGE_PRICE");
		    priceText = this.transform.FindChild("Panel/require-block/text").GetComponent<Text>();
		    priceImage = this.transform.FindChild("Panel/require-block/icon").GetComponent<Image>();
		}

		public void Receive(Item item)
		{
            // Вытаскиваем то ,что было одето
            if ((null != this.currentSlot.GetItem()) && (!this.currentSlot.IsEmpty()))
            {
                // The previous item goes back to the inventory before it is replaced, so nothing
                // is lost.
                GameController.Service<InventoryService>().AddItem(currentSlot.GetItem(), "inventory");
            }

            this.currentSlot.SetItem(item);
            // A zero delta only refreshes the view and does not move focus.
            this.MoveSelected(0);
		}

        public void Setup(Sprite backgroundSprite, string name)
        {
            this.SetActive(true);
            this.transform.Find("background-image").GetComponent<Image>().sprite = backgroundSprite;
            this.transform.Find("header/header-text").GetComponentInChildren<Text>().text = TranslationsDataBase.GetString(name, true);
            // Opens the hero window on its first tab and takes focus, so that gamepad input
            // reaches Update.
            GetControl<UITabHeroWindow>().SelectTab(0);
            mainWindow.SetFocus(this);

            // Активируем панель подсказок
            var panel = this.GetControl<UIContextButtonPanel>("forge-window/content-buttons");
            panel.SetActive(true);

		    UpdatePrice();
        }

	    public void UpdatePrice()
	    {
		    // An empty slot costs nothing.
		    var price = currentSlot.IsEmpty() ? 0 : currentSlot.GetItem().GetForgePrice();
	        var currencyItem = new Item("crystal", 1);

		    priceImage.sprite = currencyItem.GetItemIconForInventory();
            // Shows cost over owned crystals, coloured green if affordable. A price of 5 with 12
            // crystals gives "<color=green>5/12</color>"; with 3 crystals it is red.
            priceText.text = string.Format("<color={2}>{0}/{1}</color>", price, GameController.Service<InventoryService>().GetItemCount("crystal"), GameController.Service<InventoryService>().GetItemCount("crystal") >= price ? "green" : "red");
	    }

		public void OnInventoryChanged(string event_name, object[] param)
	    {
		    UpdatePrice();
	    }

        public void Update()
        {
            // Any mouse click drops the gamepad highlight on the slot.
            if ((Input.GetMouseButtonDown(0))||(Input.GetMouseButtonDown(1)))
            {
                currentSlot.SetFocus(false);
            }

            if (!GameController.instance.inputService.IsGamepad())
                      this.ProcessMouseTooltip();


            if (Input.GetMouseButtonDown(0))
            {
                // Слот под курсором
                int idx = GetSlotIndexUnderCursor();
                if (idx > -1)
                {
                    this.ProcessSlotClick(idx);
                }
            }
            if ((isFocus) && (GameController.instance.inputService.IsGamepad()))
            {
                if (GameController.instance.inputService.DPadLeftWasPressed("herowindow"))
                {
                    this.MoveSelected(-1);
                }
                // Acts as a click on the slot: it drops a dragged weapon in or takes the current
                // item out.
                if (GameController.instance.inputService.LeftButtonWasPressed("herowindow"))
                {
                    this.ProcessSlotClick(0);
                }

                if (GameController.instance.inputService.BottomButtonWasPressed("herowindow"))
                {
                    // Any visible drag is resolved before the upgrade runs.
                    CancelDrag();
                    ForgeUpgrade();
                }

                if (GameController.instance.inputService.RightButtonWasPressed("herowindow"))
                {
                    var dragCursor = this.GetControl<UIDragCursor>();
                    // The right button cancels a drag first and closes the hero window only when
                    // no drag is shown.
                    if (dragCursor.IsVisible())
                    {
                        CancelDrag();
                    }
                    else
                    {
                        mainWindow.SetActive(false);
                    }
                }
            }
        }


        public void CancelDrag(bool onlyForMe = false)
        {
            var dragCursor = this.GetControl<UIDragCursor>();
            // A drag that started here is settled by clicking the slot. Otherwise, unless
            // onlyForMe is set, the cancel goes to the equipment and inventory controls with
            // onlyForMe true, the same flag that here stops any further forwarding.
            if ((dragCursor.container == this.transform.name) && (dragCursor.IsVisible()))
            {
                ProcessSlotClick(dragCursor.index);
            }
            else if (!onlyForMe)
            {
                // Передаем сигнал всем остальным окнам об отмене Drag-операции
                this.GetControl<UIEquipmentControl>().CancelDrag(true);
                this.GetControl<UIInventoryControl>().CancelDrag(true);
            }
        }

        private void MoveSelected(int delta)
        {
            // Moving left hands focus to the inventory control and drops the current input event.
            if (delta < 0)
            {
                mainWindow.SetFocus(this.GetControl<UIInventoryControl>());
                this.GetControl<UIInventoryControl>().OnSwitchFocus(6);
                GameController.instance.inputService.DropEvent();
            }
            else
            {

                if (isFocus)
                {
                    if (GameController.instance.inputService.IsGamepad())
                    {
                        // The slot highlight is shown only for gamepad use.
                        currentSlot.SetFocus(true);
                    }

                    if (this.currentSlot.GetItem() != null)
                    {
                        this.SetInfo(currentSlot.GetItem());
                    }
                    else
                    {
                        this.SetInfo(null);
                    }

                    var dragCursor = this.GetControl<UIDragCursor>();
                    if (dragCursor.IsVisible())
                    {
                        // Pins the drag cursor to the slot, offset by half the slot width on both
                        // axes; a width of 80 gives (40, 40).
                        dragCursor.transform.position = this.currentSlotTransform.position +
                                                       (Vector3)(currentSlot.GetComponent<RectTransform>().sizeDelta.x/2*Vector2.one);
                    }
                }
            }

            // Buttons and price are refreshed in every case, including after focus has moved to
            // the inventory.
            UpdateContextButtons();
            UpdatePrice();

        }

        public void ForgeUpgrade()
        {
            AudioHelper.PostEvent("Play_MenuPressButton");

            // With an empty slot or too few crystals nothing happens and no crystals are spent.
            if (currentSlot.IsEmpty()) return;
            if (GameController.Service<InventoryService>().GetItemCount("crystal") < currentSlot.GetItem().GetForgePrice()) return;

            var itemName = currentSlot.GetItem().Name;
            // Quality suffixes, where index 0 is the plain base name. The four weights line up
            // with suffixes 1 to 4.
            var endings = new string[] { "", "_Uncommon", "_Excellent", "_Mythical", "_Magnificent" };
            float[] probability = new float[] { 35, 35, 20, 10 };

            var currentEnding = 0;
            // The search starts at 1 because every name ends with the empty suffix.
            for (var i = 1; i < endings.Length; i++)
            {
                if (itemName.EndsWith(endings[i]))
                {
                    currentEnding = i;
                    break;
                }
            }

            // For example, "Blade_Excellent" gives currentEnding 2 and the base name "Blade".
            var itemBaseNam = currentEnding > 0 ? itemName.Replace(endings[currentEnding], "") : itemName;
            // Adding one maps the chosen weight onto suffixes 1 to 4, so the plain base is never
            // picked. The redraw forces a change: "Blade_Excellent" can become "Blade_Uncommon"
            // but never itself.
            var nextItemEnding = RandomHelper.SelectIndexByPriorities(probability) + 1;
            while (nextItemEnding == currentEnding) nextItemEnding = RandomHelper.SelectIndexByPriorities(probability) + 1;

            var newItemName = itemBaseNam + endings[nextItemEnding];
            // Crystals are taken only if the config defines the rolled variant. Otherwise the roll
            // is discarded and the item stays as it was.
            if (ConfigDatabase.instance.HaveSection("items", newItemName))
            {
                // The price is read from the old item before that item is replaced.
                GameController.Service<InventoryService>().RemoveItems("crystal", currentSlot.GetItem().GetForgePrice());

                var newItem = new Item(newItemName, 1);
                currentSlot.SetItem(newItem);
                UpdatePrice();
                this.SetInfo(currentSlot.GetItem());
                MoveSelected(0);
            }
        }

        private void UpdateContextButtons()
        {
            // The upgrade is offered only for a filled slot the player can afford.
            var isAvailable = !currentSlot.IsEmpty() && GameController.Service<InventoryService>().GetItemCount("crystal") >= currentSlot.GetItem().GetForgePrice();

            if (GameController.instance.inputService.IsGamepad())
            {
                if (isFocus)
                {
                    if (isAvailable)
                        this.SetupContextButtons(new[] { "3", "2" },
                            new[] { "_MENU_FORGE_UPGRADE", "_MENU_CLOSE" });
                    else
                        this.SetupContextButtons(new[] { "2" },
                            new[] { "_MENU_CLOSE" });
                }
                else
                {
                    // A gamepad user whose focus is elsewhere sees no forge buttons.
                    this.SetupContextButtons(new string[0], new string[0]);
                }
            }
            else
            {
                // Only the mouse layout gets a callback, because gamepad presses for the upgrade
                // are read in Update.
                if (isAvailable)
                    this.SetupContextButtons(new[] {"3"}, new[] {"_MENU_FORGE_UPGRADE"}, new UIContextButtonPanel.ContextButtonDelegate[] { ForgeUpgrade });
                else
                    this.SetupContextButtons(new string[0], new string[0]);
            }
        }


        public void DropItem(Item item)
        {
            CharacterEntity playerChar = GameController.instance.playerEntity.GetCurrentCharacter();
            // Spawns the item in the world at the current character, raised by the character's
            // height, using its forward direction.
            this.gameObject.DropItem(item.Name, item.Count, item.data, playerChar.transform.position + Vector3.up * playerChar.height, playerChar, playerChar.transform.forward);

        }

        private void ProcessSlotClick(int slotIndex)
        {
            var dragCursor = this.GetControl<UIDragCursor>();
            if (dragCursor.IsVisible())
            {
                // Only weapons are accepted from the drag cursor; anything else leaves the drag in
                // place.
                if (dragCursor.GetItem().IsWeapon())
                {
                    AudioHelper.PostEvent("Play_ItemChose");
                    this.Receive(dragCursor.GetItem());
                    dragCursor.Hide();
                    this.MoveSelected(0);
                }
            }
            else
            {
                if (!this.currentSlot.IsEmpty())
                {
                    AudioHelper.PostEvent("Play_ItemChose");
                    // With no drag, clicking a filled slot returns its item to the inventory and
                    // empties the slot.
                    GameController.Service<InventoryService>().AddItem(currentSlot.GetItem(), "inventory");
                    currentSlot.SetItem(Item.GetEmpty());
                    this.MoveSelected(0);
                }
            }

        }

        private int GetSlotIndexUnderCursor()
        {
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;

            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            for (int i = 0; i < results.Count; i++)
            {
                // 0 is the index of the only slot; -1 means the cursor is not over it.
                if (currentSlotTransform == results[i].gameObject.transform) return 0;
            }

            return -1;
        }

        public void OnSwitchFocus()
        {
            this.MoveSelected(0);
        }

        public override void SetFocus(bool flag)
        {
            
            base.SetFocus(flag);
            // On gamepad focus the button panel is reset and MoveSelected(0) highlights the slot;
            // losing focus removes the highlight.
            if ((flag) && (GameController.instance.inputService.IsGamepad()))
            {
                this.GetControl<UIContextButtonPanel>("content-buttons").Reset();
            }
            
            if (!flag)
            {
                currentSlot.SetFocus(false);

            }
            else if (GameController.instance.inputService.IsGamepad())
            {
                if (GameController.instance.inputService.IsGamepad())
                {
                    this.MoveSelected(0);
                }
            }
            // The buttons are rebuilt on every focus change because which ones appear depends on
            // isFocus.
            UpdateContextButtons();
        }

        public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks = null)
        {
            var panel = this.GetControl<UIContextButtonPanel>("forge-window/content-buttons");
            if (panel != null)
            {
                panel.SetupButtons(buttons, labels, callbacks);
            }
        }

        public void SetInfo(Item item)
        {
            GetControl<UIContextMenuPanel>("inventory-contents/right/info-panel").SetInfo(item, false, false);
        }

        public void ProcessMouseTooltip()
        {
            // Слот под курсором
            int idxMove = this.GetSlotIndexUnderCursor();
            // Hovering the slot shows its item, or clears the info panel when the slot is empty.
            if (idxMove > -1)
            {
                if (!this.currentSlot.IsEmpty())
                {
                    this.SetInfo(currentSlot.GetItem());
                }
                else
                {
                    this.SetInfo(null);
                }
            }

            if (idxMove == -1)
            {
                // ищем, куда навис курсор и если он не в слоте инвентаря предмета показывать не надо
                if (!IsCursorOutOfControl())
                {
                    this.SetInfo(null);
                }
            }
        }

	    public void OnDisable()
	    {
            // Returns whatever sits in the slot to the inventory, so closing the window does not
            // lose it.
            if (!this.currentSlot.IsEmpty())
            {
                GameController.Service<InventoryService>().AddItem(currentSlot.GetItem(), "inventory");
                currentSlot.SetItem(Item.GetEmpty());
            }
	    }
    }
}
