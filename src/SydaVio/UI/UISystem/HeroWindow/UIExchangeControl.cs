/*
 * Runs a trader's buy window. Awake wraps each child of "chest" as a UISlot and subscribes to
 * inventory, money and mech-selector events. Setup binds the window to a trader's InventoryGrid,
 * copies its items into the slots and shows it. Purchases come from a left click (one unit), a
 * right-click drop-down menu, or gamepad navigation over a five-column layout with face and
 * context buttons. Each purchase takes the player's money through MoneyService, adds it to the
 * trader's money kept in the grid's intData, hands the item to UIInventoryControl and removes it
 * from the grid.
 */
using System;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.UI.UISystem.Base;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Libs.Input;
using SydaVio.Main.DownPanel;
using SydaVio.Entities.Player;
using SydaVio.UI.Inventory;
using UnityEngine.EventSystems;
using SydaVio.Main.UI.UISystem.HeroWindow;
using SydaVio.Achievements;
using SydaVio.Services.Money;
using SydaVio.Extensions;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Services;
using SydaVio.UI.UISystem.HeroWindow;

namespace SydaVio.UI.UISystem.HeroWindow
{
	internal class UIExchangeControl : UIControl
	{
		/// <summary>
		/// Slot i mirrors grid slot i, and mSlotTransforms keeps the same order so a raycast hit
		/// can be turned back into a grid index; the window starts hidden until Setup.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			Transform chest = base.transform.Find("chest");
			this.mSlotTransforms = new Transform[chest.childCount];
			this.mSlots = new UISlot[chest.childCount];
			for (int i = 0; i < chest.childCount; i++)
			{
				this.mSlotTransforms[i] = chest.GetChild(i);
				this.mSlots[i] = this.mSlotTransforms[i].gameObject.AddComponent<UISlot>();
				this.mSlots[i].container = chest.name;
			}
			this.SetActive(false);
			GlobalEvents.AttachToEvent("INVENTORY_SLOT_CHANGED", this.OnInventoryChanged);
			GlobalEvents.AttachToEvent("EVENT_MONEY_CHANGED", this.OnMoneyChanged);
			GlobalEvents.AttachToEvent("EVENT_MECH_SELECTOR_CHANGED", this.OnMechSelectorChanged);
		}

		/// <summary>
		/// A rate applies to every item when its tag list is null or empty, otherwise only to items
		/// whose Tag is listed; all others trade at 1. For example, sellRate 0.5 with sellRateTags
		/// {"weapon"} gives 0.5 for a weapon and 1 for any other tag.
		/// </summary>
		public float GetSellRateForItem(Item item)
		{
			if (this.sellRateTags == null || this.sellRateTags.Length == 0 || Array.IndexOf<string>(this.sellRateTags, item.Tag) > -1)
			{
				return this.sellRate;
			}
			return 1f;
		}

		/// <summary>
		/// Same tag rule as the sell rate; the result multiplies prices in UpdateColors, BuyOne and
		/// BuyAll.
		/// </summary>
		public float GetBuyRateForItem(Item item)
		{
			if (this.buyRateTags == null || this.buyRateTags.Length == 0 || Array.IndexOf<string>(this.buyRateTags, item.Tag) > -1)
			{
				return this.buyRate;
			}
			return 1f;
		}

		private void OnMoneyChanged(string event_name, object[] param)
		{
			this.UpdateColors();
		}

		public InventoryGrid GetGrid()
		{
			return this.currentGrid;
		}

		/// <summary>
		/// Recomputes every slot tint: empty slots are white; items the current mech can't equip
		/// take their own color, equippable shooting weapons orange and other equippable weapons
		/// red.
		/// </summary>
		public void UpdateColors()
		{
			UIEquipmentControl control = this.GetControl<UIEquipmentControl>();
			for (int i = 0; i < this.mSlots.Length; i++)
			{
				if (!this.mSlots[i].IsEmpty())
				{
					if (!this.CanEquip(this.mSlots[i].GetItem()))
					{
						this.mSlots[i].SetColor(this.mSlots[i].GetItem().GetColor());
					}
					else if (this.mSlots[i].GetItem().Tag == "shooting_weapon")
					{
						this.mSlots[i].SetColor(new Color(1f, 0.4f, 0f, 1f));
					}
					else
					{
						this.mSlots[i].SetColor(Color.red);
					}
					// Being unable to pay overrides the tint with red: a unit price of 10 at buy
					// rate 1.5 costs 15, so a player whose money can't decrease by 15 sees the
					// slot red.
					int num = Mathf.RoundToInt(this.GetBuyRateForItem(this.mSlots[i].GetItem()) * this.mSlots[i].GetItem().GetPrice());
					if (!GameController.Service<MoneyService>().CanDecrease(num))
					{
						this.mSlots[i].SetColor(Color.red);
					}
				}
				else
				{
					this.mSlots[i].SetColor(Color.white);
				}
			}
		}

		private void OnMechSelectorChanged(string event_name, object[] param)
		{
			this.UpdateColors();
		}

		/// <summary>
		/// Rates and tag lists are reset to 1 and empty at the end, so trader-specific rates must
		/// be set after Setup returns; currentGrid is assigned before Sync because Sync reads it.
		/// </summary>
		public void Setup(InventoryGrid grid, Sprite backgroundSprite, string name, string icon = "data/textures/icons/traders/daemon.png")
		{
			this.SetActive(true);
			base.transform.Find("character-icon").GetComponent<Image>().sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(icon);
			base.transform.Find("background-image").GetComponent<Image>().sprite = backgroundSprite;
			base.transform.Find("header/header-text").GetComponentInChildren<Text>().text = TranslationsDataBase.GetString(name, true);
			this.currentGrid = grid;
			this.Sync();
			this.GetControl<UITabHeroWindow>().SelectTab(0);
			this.mainWindow.SetFocus(this);
			foreach (UISlot slot in this.mSlots)
			{
				slot.grid = grid;
			}
			UIContextButtonPanel control = this.GetControl<UIContextButtonPanel>("exchange-window/content-buttons");
			control.SetActive(true);
			this.GetControl<UITabHeroWindow>().SelectTab(0);
			this.GetControl<UITabHeroWindow>().HideOthersTab(0);
			this.UpdateColors();
			this.UpdateMoney();
			this.sellRate = 1f;
			this.buyRate = 1f;
			this.sellRateTags = new string[0];
			this.buyRateTags = new string[0];
		}

		public void Sync()
		{
			for (int i = 0; i < this.mSlots.Length; i++)
			{
				this.mSlots[i].SetItem(this.currentGrid.GetItem(i));
			}
		}

		/// <summary>
		/// Parameters are read as container, slot index, item and grid; a slot is rewritten only
		/// when the change belongs to the bound grid, while colors are refreshed on every change.
		/// </summary>
		public void OnInventoryChanged(string event_name, object[] param)
		{
			string container = (string)param[0];
			InventoryGrid inventoryGrid = param[3] as InventoryGrid;
			if (inventoryGrid == this.currentGrid)
			{
				int num = (int)param[1];
				Item item = (Item)param[2];
				this.mSlots[num].SetItem(item);
			}
			this.UpdateColors();
		}

		public void Update()
		{
			// While the drop-down menu is open it owns input, so nothing here reacts.
			if (this.GetControl<UIDropDownMenu>().isActiveAndEnabled)
			{
				return;
			}
			// Any mouse click drops the gamepad selection and slot highlights before the click
			// itself is handled below.
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				this.m_SelectedItem = -1;
				for (int i = 0; i < this.mSlots.Length; i++)
				{
					this.mSlots[i].SetFocus(false);
				}
			}
			if (!GameController.instance.inputService.IsGamepad())
			{
				this.ProcessMouseTooltip();
			}
			// A left click on a slot buys one unit; a right click opens that slot's buy menu.
			if (Input.GetMouseButtonDown(0))
			{
				int slotIndexUnderCursor = this.GetSlotIndexUnderCursor();
				if (slotIndexUnderCursor > -1)
				{
					this.ProcessSlotClick(slotIndexUnderCursor);
				}
			}
			if (Input.GetMouseButtonDown(1))
			{
				int slotIndexUnderCursor2 = this.GetSlotIndexUnderCursor();
				if (slotIndexUnderCursor2 > -1)
				{
					this.ProcessSlotMenu(slotIndexUnderCursor2);
				}
			}
			// Gamepad navigation assumes five slots per row: left and right move by 1, up and down
			// by 5.
			if (this.isFocus)
			{
				if (GameController.instance.inputService.DPadLeftWasPressed("herowindow"))
				{
					this.MoveSelected(-1);
					AudioHelper.PostEvent("Play_MenuPressButton");
				}
				if (GameController.instance.inputService.DPadRightWasPressed("herowindow"))
				{
					this.MoveSelected(1);
					AudioHelper.PostEvent("Play_MenuPressButton");
				}
				if (GameController.instance.inputService.DPadDawnWasPressed("herowindow"))
				{
					this.MoveSelected(5);
					AudioHelper.PostEvent("Play_MenuPressButton");
				}
				if (GameController.instance.inputService.DPadUpWasPressed("herowindow"))
				{
					this.MoveSelected(-5);
					AudioHelper.PostEvent("Play_MenuPressButton");
				}
				// The buy buttons need a selection; m_SelectedItem stays -1 until MoveSelected
				// runs.
				if (GameController.instance.inputService.LeftButtonWasPressed("herowindow") && this.m_SelectedItem > -1)
				{
					AudioHelper.PostEvent("Play_MenuPressButton");
					this.BuyOne();
				}
				if (GameController.instance.inputService.TopButtonWasPressed("herowindow") && this.m_SelectedItem > -1)
				{
					AudioHelper.PostEvent("Play_MenuPressButton");
					this.BuyAll();
				}
				if (GameController.instance.inputService.BottomButtonWasPressed("herowindow") && this.m_SelectedItem > -1)
				{
					this.CancelDrag(false);
					this.ProcessSlotMenu(this.m_SelectedItem);
				}
				if (GameController.instance.inputService.RightButtonWasPressed("herowindow"))
				{
					this.Close();
				}
			}
		}

		/// <summary>
		/// Closing is two-stage: with a drag cursor visible the press only cancels the drag, and
		/// the window closes on a later press.
		/// </summary>
		public void Close()
		{
			if (this.GetControl<UIDragCursor>().IsVisible())
			{
				this.CancelDrag(false);
				return;
			}
			this.mainWindow.SetActive(false);
		}

		/// <summary>
		/// A drag started from this control (its container equals this object's name) is routed
		/// back through ProcessSlotClick at the drag's index; otherwise, unless onlyForMe is set,
		/// the equipment and inventory controls are asked to cancel with onlyForMe true.
		/// </summary>
		public void CancelDrag(bool onlyForMe = false)
		{
			UIDragCursor control = this.GetControl<UIDragCursor>();
			if (control.container == base.transform.name && control.IsVisible())
			{
				this.ProcessSlotClick(control.index);
				return;
			}
			if (!onlyForMe)
			{
				this.GetControl<UIEquipmentControl>().CancelDrag(true);
				this.GetControl<UIInventoryControl>().CancelDrag(true);
			}
		}

		/// <summary>
		/// With no selection the first move lands on slot 0 whatever the delta. Otherwise the index
		/// wraps over the grid size: with 20 slots, 17 + 5 gives 22 and wraps to 2, and 2 - 5 gives
		/// -3 and wraps to 17.
		/// </summary>
		private void MoveSelected(int delta)
		{
			if (this.m_SelectedItem < 0)
			{
				this.m_SelectedItem = 0;
			}
			else
			{
				// Moving left from the first column hands focus to the inventory control instead
				// of wrapping, and the selection index here is left unchanged.
				if (this.m_SelectedItem % 5 == 0 && delta == -1)
				{
					this.mainWindow.SetFocus(this.GetControl<UIInventoryControl>());
					this.GetControl<UIInventoryControl>().OnSwitchFocus(6);
					GameController.instance.inputService.DropEvent();
				}
				else
				{
					this.m_SelectedItem += delta;
					while (this.m_SelectedItem >= this.currentGrid.Count)
					{
						this.m_SelectedItem -= this.currentGrid.Count;
					}
					while (this.m_SelectedItem < 0)
					{
						this.m_SelectedItem += this.currentGrid.Count;
					}
				}
			}
			if (this.isFocus)
			{
				UIDragCursor control = this.GetControl<UIDragCursor>();
				for (int i = 0; i < this.mSlots.Length; i++)
				{
					this.mSlots[i].SetFocus(i == this.m_SelectedItem);
					if (i == this.m_SelectedItem && control.IsVisible())
					{
						// A visible drag cursor follows the selection, offset by half the slot's
						// width on both axes.
						control.transform.position = this.mSlotTransforms[i].position + (Vector3)(this.mSlots[i].GetComponent<RectTransform>().sizeDelta.x / 2f * Vector2.one);
					}
				}
				this.UpdateContextButtons();
			}
			// The info panel is updated even when focus was just handed to the inventory.
			if (!this.mSlots[this.m_SelectedItem].IsEmpty())
			{
				this.SetInfo(this.mSlots[this.m_SelectedItem].GetItem(), true, false);
				return;

			}
			this.SetInfo(null, true, false);
		}

		/// <summary>
		/// Puts an item into the trader's grid and returns AddItem's result unchanged.
		/// </summary>
		public Item Receive(Item item)
		{
			return this.currentGrid.AddItem(item);
		}

		public void BuyAll()
		{
			AudioHelper.PostEvent("Play_MenuPressButton");
			this.BuyAll(this.m_SelectedItem);
		}

		/// <summary>
		/// Tries to buy the whole stack at once; if the player can't pay for it, units are bought
		/// one at a time until BuyOne returns false, when the slot reads empty or one unit is
		/// unaffordable. Only the whole-stack purchase returns true, so a partial buy still reports
		/// false. Example: units at 10 after the rate, a stack of five and 32 money buy three
		/// units, and the fourth attempt fails.
		/// </summary>
		public bool BuyAll(int slotIndex)
		{
			if (this.mSlots[slotIndex].IsEmpty())
			{
				return false;
			}
			Item item = this.mSlots[slotIndex].GetItem();
			bool result = false;
			// The whole stack's price is GetFullPrice times the item's buy rate, rounded to whole
			// money.
			int num = Mathf.RoundToInt(item.GetFullPrice() * this.GetBuyRateForItem(item));
			if (GameController.Service<MoneyService>().CanDecrease(num))
			{
				GameController.Service<AchievementService>().IncreaseRealtimeCounter("TRADE_MONEY_SPEND", num);
				GameController.Service<MoneyService>().Decrease(num);
				this.IncreaseTraderMoney(num);
				// The player gets a clone of the stack while the grid loses item.Count units from
				// the slot.
				this.GetControl<UIInventoryControl>().Receive(item.Clone());
				this.currentGrid.RemoveFromSlot(slotIndex, item.Count);
				result = true;
			}
			else
			{
				while (this.BuyOne(slotIndex))
				{
				}
			}
			this.UpdateContextButtons();
			return result;
		}

		public void BuyOne()
		{
			this.BuyOne(this.m_SelectedItem);
		}

		/// <summary>
		/// Buys a single unit at GetPrice times the buy rate; on failure the money display is
		/// punched and nothing else changes.
		/// </summary>
		public bool BuyOne(int slotIndex)
		{
			if (this.mSlots[slotIndex].IsEmpty())
			{
				return false;
			}
			Item item = this.mSlots[slotIndex].GetItem();
			bool result = false;
			int num = Mathf.RoundToInt(item.GetPrice() * this.GetBuyRateForItem(item));
			if (GameController.Service<MoneyService>().CanDecrease(num))
			{
				GameController.Service<AchievementService>().IncreaseRealtimeCounter("TRADE_MONEY_SPEND", num);
				GameController.Service<MoneyService>().Decrease(num);
				this.IncreaseTraderMoney(num);
				// The player receives a new one-unit item with null data, so per-item data of the
				// stack is not carried over.
				this.GetControl<UIInventoryControl>().Receive(new Item(item.Name, 1, null));
				this.currentGrid.RemoveFromSlot(slotIndex, 1);
				result = true;
			}
			else
			{
				this.GetControl<UIMoneyControl>().Punch();
			}
			this.UpdateContextButtons();
			return result;
		}

		/// <summary>
		/// Context buttons are only used with a gamepad: focused with a filled selection gives buy
		/// one, buy all and close; focused otherwise gives only close; unfocused clears the panel.
		/// With mouse and keyboard the panel is left as it is.
		/// </summary>
		public void UpdateContextButtons()
		{
			if (this.isFocus && GameController.instance.inputService.IsGamepad())
			{
				bool flag = false;
				if (this.m_SelectedItem > -1 && !this.mSlots[this.m_SelectedItem].IsEmpty())
				{
					this.SetupContextButtons(new string[]
					{
						"4",
						"1",
						"2"
					}, new string[]
					{
						"_MENU_BUY_ONE",
						"_MENU_BUY_ALL",
						"_MENU_CLOSE"
					}, new UIContextButtonPanel.ContextButtonDelegate[]
					{
						delegate()
						{
							this.BuyOne();
						},
						delegate()
						{
							this.BuyAll();
						},
						delegate()
						{
							this.Close();
						}
					});
					flag = true;
				}
				if (!flag)
				{
					this.SetupContextButtons(new string[]
					{
						"2"
					}, new string[]
					{
						"_MENU_CLOSE"
					}, new UIContextButtonPanel.ContextButtonDelegate[]
					{
						delegate()
						{
							this.Close();
						}
					});
				}
				return;
			}
			if (!GameController.instance.inputService.IsGamepad())
			{
				return;
			}
			this.SetupContextButtons(new string[0], new string[0], new UIContextButtonPanel.ContextButtonDelegate[0]);
		}

		/// <summary>
		/// Empty slots get no menu. Actions are inserted at index 0, so buy one ends up above buy
		/// all; the delegates capture slotIndex, so they act on the right-clicked slot rather than
		/// the current selection.
		/// </summary>
		private void ProcessSlotMenu(int slotIndex)
		{
			if (this.mSlots[slotIndex].IsEmpty())
			{
				return;
			}
			UIDropDownMenu control = this.GetControl<UIDropDownMenu>();
			control.transform.position = this.mSlotTransforms[slotIndex].position;
			Item item = this.mSlots[slotIndex].GetItem();
			List<UIPopupAction> list = new List<UIPopupAction>();
			list.Insert(0, new UIDelegatePopupAction("_MENU_BUY_ALL", delegate()
			{
				this.BuyAll(slotIndex);
			}));
			list.Insert(0, new UIDelegatePopupAction("_MENU_BUY_ONE", delegate()
			{
				this.BuyOne(slotIndex);
			}));
			control.Setup(this.mSlots[slotIndex].GetItem().GetTextName(), list.ToArray(), this);
		}

		/// <summary>
		/// Drops the item into the world at the current character's position raised by its height,
		/// passing the character and its forward direction along.
		/// </summary>
		public void DropItem(Item item)
		{
			CharacterEntity currentCharacter = GameController.instance.playerEntity.GetCurrentCharacter();
			base.gameObject.DropItem(item.Name, item.Count, item.data, currentCharacter.transform.position + Vector3.up * currentCharacter.height, currentCharacter, currentCharacter.transform.forward);
		}

		private void ProcessSlotClick(int slotIndex)
		{
			AudioHelper.PostEvent("Play_MenuPressButton");
			this.BuyOne(slotIndex);
		}

		/// <summary>
		/// Raycasts all UI under the mouse and returns the first hit whose transform is exactly one
		/// of the slot transforms, or -1; hits on a slot's child objects do not match.
		/// </summary>
		private int GetSlotIndexUnderCursor()
		{
			PointerEventData eventData = new PointerEventData(EventSystem.current)
			{
				position = Input.mousePosition
			};
			List<RaycastResult> list = new List<RaycastResult>();
			EventSystem.current.RaycastAll(eventData, list);
			for (int i = 0; i < list.Count; i++)
			{
				int num = Array.IndexOf<Transform>(this.mSlotTransforms, list[i].gameObject.transform);
				if (num > -1)
				{
					return num;
				}
			}
			return -1;
		}

		private CharacterEntity GetCurrentCharacter()
		{
			return this.GetControl<UIMechSelectorControl>().GetCurrentCharacter();
		}

		/// <summary>
		/// Only weapons and shooting weapons whose SubTag equals the current mech's "weaponTag"
		/// config value count as equippable.
		/// </summary>
		private bool CanEquip(Item item)
		{
			return (item.Tag == "weapon" || item.Tag == "shooting_weapon") && item.SubTag == this.GetCurrentCharacter().config.GetString("weaponTag", "");
		}

		/// <summary>
		/// Resets the selection to slot 0; MoveSelected(0) then refreshes highlights, context
		/// buttons and the info panel without moving.
		/// </summary>
		public void OnSwitchFocus()
		{
			this.m_SelectedItem = 0;
			this.MoveSelected(0);
		}

		/// <summary>
		/// Losing focus clears every slot highlight; gaining it with a gamepad resets the context
		/// panel and runs MoveSelected(0), which selects slot 0 when nothing was selected.
		/// </summary>
		public override void SetFocus(bool flag)
		{
			base.SetFocus(flag);
			if (flag && GameController.instance.inputService.IsGamepad())
			{
				base.GetControl<UIContextButtonPanel>("content-buttons").Reset();
			}
			if (!flag)
			{
				for (int i = 0; i < this.mSlots.Length; i++)
				{
					this.SetFocus(i, false);
				}
			}
			else if (GameController.instance.inputService.IsGamepad() && GameController.instance.inputService.IsGamepad())
			{
				this.MoveSelected(0);
			}
			this.UpdateContextButtons();
		}

		public void SetFocus(int slotId, bool flag)
		{
			this.mSlots[slotId].SetFocus(flag);
		}

		/// <summary>
		/// Does nothing when the exchange window has no content-buttons panel.
		/// </summary>
		public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks = null)
		{
			UIContextButtonPanel buttonPanel = this.GetControl<UIContextButtonPanel>("exchange-window/content-buttons");
			if (buttonPanel != null)
			{
				buttonPanel.SetupButtons(buttons, labels, callbacks);
			}
		}

		public void SetInfo(Item item, bool exchangeMode = true, bool sellMode = false)
		{
			this.GetControl<UIContextMenuPanel>("exchange-window/info-panel").SetInfo(item, exchangeMode, sellMode);
		}

		/// <summary>
		/// Over a slot the info panel shows its item or is cleared; off every slot it is cleared
		/// only while the cursor is still inside this control, so leaving the control keeps
		/// whatever another control shows.
		/// </summary>
		public void ProcessMouseTooltip()
		{
			int slotIndexUnderCursor = this.GetSlotIndexUnderCursor();
			if (slotIndexUnderCursor > -1)
			{
				if (!this.mSlots[slotIndexUnderCursor].IsEmpty())
				{
					this.SetInfo(this.mSlots[slotIndexUnderCursor].GetItem(), true, false);
				}
				else
				{
					this.SetInfo(null, true, false);
				}
			}
			if (slotIndexUnderCursor == -1 && !base.IsCursorOutOfControl())
			{
				this.SetInfo(null, true, false);
			}
		}

		/// <summary>
		/// A grid slot counts as free when it holds null or a zero-count item.
		/// </summary>
		public bool HasEmptyPlace()
		{
			for (int i = 0; i < this.currentGrid.Count; i++)
			{
				Item item = this.currentGrid.GetItem(i);
				if (item == null || item.Count == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks the trader's money, not the player's.
		/// </summary>
		public bool CanDecrease(int money)
		{
			return this.GetTraderMoney() >= money;
		}

		public void UpdateMoney()
		{
			this.GetControl<UITraderMoneyControl>().SetMoney(this.currentGrid.intData);
		}

		/// <summary>
		/// The trader's money lives in the grid's intData, so it stays with that grid between
		/// openings; every change goes through the methods below, which refresh
		/// UITraderMoneyControl.
		/// </summary>
		public int GetTraderMoney()
		{
			return this.currentGrid.intData;
		}

		public void DecreaseTraderMoney(int decrease)
		{
			this.currentGrid.intData -= decrease;
			this.UpdateMoney();
		}

		public void IncreaseTraderMoney(int increase)
		{
			this.currentGrid.intData += increase;
			this.UpdateMoney();
		}

		public float sellRate = 1f;

		public float buyRate = 1f;

		/// <summary>
		/// Tag lists that limit where sellRate and buyRate apply; empty means every item.
		/// </summary>
		public string[] sellRateTags = new string[0];

		public string[] buyRateTags = new string[0];

		private Transform[] mSlotTransforms;

		private UISlot[] mSlots;

		private InventoryGrid currentGrid;

		/// <summary>
		/// Gamepad selection index into mSlots; -1 means nothing selected.
		/// </summary>
		private int m_SelectedItem = -1;
	}
}
