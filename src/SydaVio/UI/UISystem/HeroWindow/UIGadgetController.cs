/*
 * Runs the gadget quick-bar. Awake wraps each child as a UISlot and subscribes to InventoryService
 * changes, which refresh slot counts and auto-bind newly received gadgets. Slots hold their own
 * item copies whose Count mirrors the inventory total, so equipping takes nothing out of the
 * inventory. Update applies a gadget on click or hotkey, or equips a gadget dragged from the
 * inventory, and shows the gamepad or keyboard helper. Applying reads the item's "require" config
 * value, loads that class through CodeLoader and calls Apply on the new instance; Save and Load
 * keep slot bindings as item names by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.UI.UISystem.Base;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using SydaVio.DialogueSystem;
using SydaVio.Libs.Input;
using SydaVio.Entities.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using SydaVio.Extensions;
using SydaVio.Entities.Gadgets;
using SydaVio.UI.UISystem.HeroWindow;


namespace SydaVio.UI.UISystem.HeroWindow
{
	internal class UIGadgetController : UIControl
	{
		public override void Awake()
		{
			base.Awake();
			Transform transform = base.transform;
			int childCount = transform.childCount;
			this.mSlotTransforms = new Transform[childCount];
			this.mSlots = new UISlot[childCount];
			for (int i = 0; i < childCount; i++)
			{
				this.mSlotTransforms[i] = transform.GetChild(i);
				this.mSlots[i] = this.mSlotTransforms[i].gameObject.AddComponent<UISlot>();
				this.mSlots[i].container = transform.name;
			}
			this.gamepadHelper = base.transform.parent.FindChild("helper").gameObject;
			this.keyboardHelper = base.transform.parent.FindChild("kbhelper").gameObject;
			this.keyboardHelper.SetActive(false);
			this.gamepadHelper.SetActive(false);
			GameController.Service<InventoryService>().OnInventoryChanged += this.OnInventoryChanged;
		}

		public void UpdateCounts()
		{
			for (int i = 0; i < this.mSlots.Length; i++)
			{
				if (this.mSlots[i].GetItem() != null)
				{
					this.mSlots[i].UpdateGadgetCount();
				}
			}
		}

		/// <summary>
		/// Only changes to the "inventory" container matter; a positive count of a named item may
		/// trigger auto-binding.
		/// </summary>
		public void OnInventoryChanged(string container, int slotIndex, string name, int count, Hashtable data)
		{
			if (container != "inventory")
			{
				return;
			}
			this.UpdateCounts();
			if (count > 0 && !string.IsNullOrEmpty(name))
			{
				this.Autobind(name);
			}
		}

		/// <summary>
		/// Nothing happens when the item already sits in some slot. Otherwise only the first empty
		/// slot is considered: a gadget-tagged item is equipped there, anything else binds nowhere,
		/// and with no empty slot nothing is bound.
		/// </summary>
		public void Autobind(string name)
		{
			for (int i = 0; i < this.mSlots.Length; i++)
			{
				if (!this.mSlots[i].IsEmpty())
				{
					if (this.mSlots[i].GetItem().Name == name)
					{
						return;
					}
				}
			}
			for (int j = 0; j < this.mSlots.Length; j++)
			{
				if (this.mSlots[j].IsEmpty())
				{
					IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", name);
					if (section != null && section.GetString("tag", "") == "gadget")
					{
						this.Equip(new Item(name, 1, null), j);
					}
					break;
				}
			}
		}

		public bool IsGadgetClick()
		{
			return this.GetSlotIndexUnderCursor() > -1;
		}

		public void Update()
		{
			// Clicks are ignored while dialogues run or the "deathwindow" input layer is active.
			if (Input.GetMouseButtonDown(0) && !GameController.Service<DialoguesService>().enabled && !GameController.instance.inputService.CheckLayer("deathwindow"))
			{
				int slotIndexUnderCursor = this.GetSlotIndexUnderCursor();
				if (slotIndexUnderCursor > -1)
				{
					this.ProcessSlotClick(slotIndexUnderCursor);
				}
			}
			// Hotkeys work only when CheckLayer(null) holds; alternative bindings map to the same
			// slots 0 to 3, and at most one gadget is applied per frame.
			if (GameController.instance.inputService.CheckLayer(null))
			{
				if (InputService.adaptiveControll.WasSelectGadget0())
				{
					this.ApplyGadget(0);
				}
				else if (InputService.adaptiveControll.WasSelectGadget1())
				{
					this.ApplyGadget(1);
				}
				else if (InputService.adaptiveControll.WasSelectGadget2())
				{
					this.ApplyGadget(2);
				}
				else if (InputService.adaptiveControll.WasSelectGadget3())
				{
					this.ApplyGadget(3);
				}
				else if (InputService.adaptiveControll.WasSelectAlternativeGadget1())
				{
					this.ApplyGadget(0);
				}
				else if (InputService.adaptiveControll.WasSelectAlternativeGadget2())
				{
					this.ApplyGadget(1);
				}
				else if (InputService.adaptiveControll.WasSelectAlternativeGadget3())
				{
					this.ApplyGadget(2);
				}
				else if (InputService.adaptiveControll.WasSelectAlternativeGadget4())
				{
					this.ApplyGadget(3);
				}
			}
			// Helpers are switched only when the shown one doesn't match the current input device.
			bool flag = GameController.instance.inputService.IsGamepad();
			if (flag && !this.gamepadHelper.activeSelf)
			{
				this.gamepadHelper.SetActive(true);
				this.keyboardHelper.SetActive(false);
			}
			if (!flag && !this.keyboardHelper.activeSelf)
			{
				this.gamepadHelper.SetActive(false);
				this.keyboardHelper.SetActive(true);
			}
		}

		private bool CanEquip(Item item, int index)
		{
			return item.Tag == "gadget";
		}

		/// <summary>
		/// When CheckLayer(null) holds the click applies the gadget; otherwise it only equips a
		/// visible drag from the hero window, cloning the dragged item before cancelling the
		/// inventory drag. Dragged non-gadgets are left alone.
		/// </summary>
		private void ProcessSlotClick(int slotIndex)
		{
			if (GameController.instance.inputService.CheckLayer(null))
			{
				this.ApplyGadget(slotIndex);
			}
			else
			{
				UIDragCursor control = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIDragCursor>();
				if (control.IsVisible())
				{
					if (this.CanEquip(control.GetItem(), slotIndex))
					{
						Item item = control.GetItem().Clone();
						GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIInventoryControl>().CancelDrag(false);
						this.Equip(item, slotIndex);
					}
					return;

				}
			}
		}

		/// <summary>
		/// A negative index means the first empty slot, falling back to slot 0, which is
		/// overwritten, when all are full. The same gadget is unequipped from every slot first so
		/// each name shows once: equipping a gadget into slot 2 while it sits in slot 0 empties
		/// slot 0. The copy's Count is set to the inventory total.
		/// </summary>
		public void Equip(Item item, int slotIndex)
		{
			if (slotIndex < 0)
			{
				for (int i = 0; i < this.mSlots.Length; i++)
				{
					if (this.mSlots[i].IsEmpty())
					{
						slotIndex = i;
						break;
					}
				}
				if (slotIndex < 0)
				{
					slotIndex = 0;
				}
			}
			for (int j = 0; j < this.mSlots.Length; j++)
			{
				if (this.mSlots[j].GetItem() != null && this.mSlots[j].GetItem().Name == item.Name)
				{
					this.Unequip(j);
				}
			}
			Item item2 = item.Clone();
			item2.Count = GameController.Service<InventoryService>().GetItemCount(item2.Name);
			this.mSlots[slotIndex].SetItem(item2);
		}

		public void Unequip(int slotIndex)
		{
			this.mSlots[slotIndex].SetItem(Item.GetEmpty());
		}

		/// <summary>
		/// Does nothing for empty slots, items without a "require" value, or a loaded class that
		/// doesn't implement IGadgetInterface; the instance is built with the current character and
		/// the item name.
		/// </summary>
		public void ApplyGadget(int slotIndex)
		{
			if (this.mSlots[slotIndex].IsEmpty())
			{
				return;
			}
			Item item = this.mSlots[slotIndex].GetItem();
			IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", item.Name);
			string requiredClass = section.GetString("require", "");
			if (!string.IsNullOrEmpty(requiredClass))
			{
				GameEntity currentCharacter = GameController.instance.playerEntity.GetCurrentCharacter();
				IGadgetInterface gadgetInterface = Activator.CreateInstance(CodeLoader.instance.LoadClass(requiredClass), new object[]
				{
					currentCharacter,
					item.Name
				}) as IGadgetInterface;
				if (gadgetInterface != null)
				{
					gadgetInterface.Apply(slotIndex, false);
				}
			}
		}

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

		/// <summary>
		/// Slots with no item give null entries, which Load skips.
		/// </summary>
		public string[] Save()
		{
			string[] array = new string[this.mSlots.Length];
			for (int i = 0; i < this.mSlots.Length; i++)
			{
				if (this.mSlots[i].GetItem() != null)
				{
					array[i] = this.mSlots[i].GetItem().Name;
				}
			}
			return array;
		}

		/// <summary>
		/// gadgetData needs at least as many entries as there are slots; each name is re-equipped
		/// at its index, so counts are read fresh from the inventory.
		/// </summary>
		public void Load(string[] gadgetData)
		{
			for (int i = 0; i < this.mSlots.Length; i++)
			{
				if (!string.IsNullOrEmpty(gadgetData[i]))
				{
					this.Equip(new Item(gadgetData[i], 1, null), i);
				}
			}
		}

		private Transform[] mSlotTransforms;

		private UISlot[] mSlots;

		private GameObject gamepadHelper;

		private GameObject keyboardHelper;
	}
}
