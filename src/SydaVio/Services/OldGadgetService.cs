/*
 * Runs the four gadget slots of the "Gadgets" UI window over an InventoryGrid supplied through
 * SetGadgets. A slot button either drops the drag cursor's item into the slot, returning any
 * replaced item to the inventory, or uses the slot; Update does the same use for the gadget key
 * bindings. Using a gadget creates the class named in the item's "require" config entry, and each
 * successful Apply spends one from the stack. Changes to the grid are mirrored in the slot's icon
 * and count text.
 */
using System;

using SydaVio.Core;
using SydaVio.Entities.Gadgets;
using SydaVio.Extensions.Components.Inventory;

using UnityEngine;
using UnityEngine.UI;
using SydaVio.Libs.Input;
using SydaVio.UI.UISystem.HeroWindow;

namespace SydaVio.Services
{
	class OldGadgetService : BaseService
	{
	    /// <summary>
	    /// Null until SetGadgets is called; the methods that guard on it do nothing before then.
	    /// </summary>
	    InventoryGrid _gadgets;
		GameObject _window;
		public OldGadgetService()
		{
            // Requires a scene object named "Gadgets" when the service is constructed; any of
            // Gadget0 to Gadget3 that is missing gets no click handler.
            _window = GameObject.Find("Gadgets");
		    for (int i = 0; i < 4; ++i)
		    {
		        var slot = _window.transform.FindChild("Gadget" + i);
		        if (slot != null)
		        {
		            // Copies the loop variable so each listener keeps its own slot index.
		            int index = i;
                    slot.GetComponent<Button>().onClick.AddListener(() =>
		            {
                        var cursor = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIDragCursor>();
                        if (cursor.IsVisible())
		                {
		                    // The dropped item goes into the slot and whatever it replaces goes
		                    // back to the inventory; the cursor is hidden either way.
		                    var rep = AddGadget(cursor.GetItem(), index);
		                    if (rep != null)
                                GameController.Service<Extensions.Components.Inventory.InventoryService>().AddItem(rep, null);
		                    cursor.Hide();
		                }
                        else
		                {
                            UseSlot(index);
		                }
		            });
		        }
		    }
        }

		public override bool NeedUpdate()
		{
			return true;
		}

		public override void Update()
		{
			// Each check is separate, so several slots can be used in one frame; the alternative
			// bindings pass hardActivate true for slots 0 to 3.
			if (InputService.adaptiveControll.WasSelectGadget0())
			{
				UseSlot(0);
			}
			if (InputService.adaptiveControll.WasSelectGadget1())
			{
			    UseSlot(1);
			}
			if (InputService.adaptiveControll.WasSelectGadget2())
			{
			    UseSlot(2);
			}
			if (InputService.adaptiveControll.WasSelectGadget3())
			{
			    UseSlot(3);
			}
            if (InputService.adaptiveControll.WasSelectAlternativeGadget1())
            {
                UseSlot(0, true);
            }
            if (InputService.adaptiveControll.WasSelectAlternativeGadget2())
            {
                UseSlot(1, true);
            }
            if (InputService.adaptiveControll.WasSelectAlternativeGadget3())
            {
                UseSlot(2, true);
            }
            if (InputService.adaptiveControll.WasSelectAlternativeGadget4())
            {
                UseSlot(3, true);
            }
		}

        /// <summary>
        /// Stores a clone of the item, so later changes to the cursor's item don't reach the slot.
        /// Returns a clone of the item it replaced, or null when the slot was empty or out of
        /// range.
        /// </summary>
        public Item AddGadget(Item item, int slot)
		{
            if (item != null)
            {
                item = item.Clone();
            }
		    Item rep = null;
            if (_gadgets != null && slot >= 0 && slot < _gadgets.Count)
		    {
                rep = _gadgets.GetItem(slot);
                if (rep != null)
					rep = rep.Clone();
                _gadgets.SetItem(slot, item);

                var parent = _window.transform.FindChild("Gadget" + slot);
                if (parent != null)
                {
                    if (item != null)
                    {
                        parent.GetComponent<Image>().sprite = item.GetItemIconForGadget();
                        parent.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);

                        // A stack of one hides its count by making the text fully transparent;
                        // larger stacks show the number in white.
                        if (item.Count == 1)
                            parent.FindChild("Count").GetComponent<Text>().color = new Color(0f, 0f, 0f, 0f);
                        else
                        {
                            parent.FindChild("Count").GetComponent<Text>().text = item.Count.ToString();
                            parent.FindChild("Count").GetComponent<Text>().color = new Color(1f, 1f, 1f, 1f);
                        }
                    }
                    else
                    {
                        // A null item clears the slot's picture and hides the count.
                        parent.GetComponent<Image>().sprite = null;
                        parent.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);

                        parent.FindChild("Count").GetComponent<Text>().color = new Color(0f, 0f, 0f, 0f);
                    }
                }
            }
            return rep;
        }

		/// <summary>
		/// Empties a slot and hands back the item that was there, uncloned, or null for an empty or
		/// out-of-range slot.
		/// </summary>
		public Item RemoveGadget(int slot)
		{
		    Item rep = null;
            if (_gadgets != null && slot >= 0 && slot < _gadgets.Count)
			{
                rep = _gadgets.GetItem(slot);
                _gadgets.SetItem(slot, null);

                var parent = _window.transform.FindChild("Gadget" + slot);
                if (parent != null)
                {
                    parent.GetComponent<Image>().sprite = null;
                    parent.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);

                    parent.FindChild("Count").GetComponent<Text>().color = new Color(0f, 0f, 0f, 0f);
                }
            }
            return rep;
		}

        public Item GetGadget(int index)
        {
            return _gadgets.GetItems()[index];
        }

        /// <summary>
        /// Takes count units from a slot. If that leaves zero or fewer, the slot is emptied;
        /// otherwise the stack shrinks, so 5 minus 2 leaves 3, shown as "3".
        /// </summary>
        public void RemoveGadget(int index, int count)
        {
            Item rep = null;
            if (_gadgets != null && index >= 0 && index < _gadgets.Count)
            {
                rep = _gadgets.GetItem(index);
                if (rep.Count - count <= 0)
                {
                    _gadgets.SetItem(index, null);

                    var parent = _window.transform.FindChild("Gadget" + index);
                    if (parent != null)
                    {
                        parent.GetComponent<Image>().sprite = null;
                        parent.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);

                        parent.FindChild("Count").GetComponent<Text>().color = new Color(0f, 0f, 0f, 0f);
                    }
                }
                else
                {
                    rep.Count -= count;

                    if (rep.Count == 1)
                        _window.transform.FindChild("Gadget" + index).FindChild("Count").GetComponent<Text>().color = new Color(0f, 0f, 0f, 0f);
                    else
                    {
                        _window.transform.FindChild("Gadget" + index).FindChild("Count").GetComponent<Text>().text = rep.Count.ToString();
                        _window.transform.FindChild("Gadget" + index).FindChild("Count").GetComponent<Text>().color = new Color(0f, 0f, 0f, 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Matches by item name, so any stack of the same gadget counts regardless of its size.
        /// </summary>
        public bool ContainsGadget(Item item)
        {
            if (item == null)
                return false;
            var gadgets = _gadgets.GetItems();
            for (int i = 0; i < gadgets.Length; ++i)
            {
                if (gadgets[i] != null && gadgets[i].Name == item.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// hardActivate says whether the alternative binding fired. Items whose config sets
        /// hardActivate are used only when this flag equals whether the input is a gamepad.
        /// </summary>
        public void UseSlot(int slot, bool hardActivate = false)
        {
            if (_gadgets != null && slot >= 0 && slot < _gadgets.Count)
            {
                Item gadget = _gadgets.GetItem(slot);
                if (gadget != null)
                {
                    IniSectionAccessor section = ConfigDatabase.instance.GetSection("items", gadget.Name);
                    string gadgetClassName = section.GetString("require", "");
                    if (section.GetBool("hardActivate", false) && GameController.instance.inputService.IsGamepad() != hardActivate)
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(gadgetClassName))
                    {
                        var entity = GameController.instance.playerEntity.GetCurrentCharacter();
						// The gadget class is loaded by name and built with the current character
						// and the item name; an object that is not an IGadgetInterface leads to
						// nothing further.
						object obj = Activator.CreateInstance(CodeLoader.instance.LoadClass(gadgetClassName), new object[] { entity, gadget.Name });
                        var gadgetInterface = obj as IGadgetInterface;
                        if (gadgetInterface != null)
                        {
                            // Only a successful Apply spends one unit; for example, a stack of 2
                            // drops to 1 and its count text is hidden.
                            if (gadgetInterface.Apply(slot, true))
                            {
                                gadget.Count--;

                                if (gadget.Count == 1)
                                    _window.transform.FindChild("Gadget" + slot).FindChild("Count").GetComponent<Text>().color = new Color(0f, 0f, 0f, 0f);
                                else
                                {
                                    _window.transform.FindChild("Gadget" + slot).FindChild("Count").GetComponent<Text>().text = gadget.Count.ToString();
                                    _window.transform.FindChild("Gadget" + slot).FindChild("Count").GetComponent<Text>().color = new Color(0f, 0f, 0f, 1f);
                                }
                            } 
                            // Checked even when Apply failed, so a stack already at zero is
                            // cleared from the slot.
                            if (gadget.Count <= 0)
                            {
                                RemoveGadget(slot);
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Keeps the grid by reference and redraws each slot from it; because AddGadget writes
		/// clones back, each slot then holds a clone of its former item.
		/// </summary>
		public void SetGadgets(InventoryGrid gadgets)
		{
		    _gadgets = gadgets;
            for (int i = 0; i < _gadgets.Count; ++i)
                AddGadget(_gadgets.GetItem(i), i);
		}
	}
}
