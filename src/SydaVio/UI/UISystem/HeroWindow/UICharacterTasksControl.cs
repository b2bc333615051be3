/*
 * Shows a tree of character-task slots for the set picked in the mech selector control, and tracks
 * which slot is selected. Awake turns every "slot_" child of the four named layout containers into
 * a tree item. SelectLayout then shows only the container whose name matches the lowercased set
 * name and points slots at its items. UpdateTree fills those slots with subset names from the task
 * service and reselects one. SelectTreeItem moves the highlight, remembers the index per set name
 * and raises EVENT_SUBTYPE_SELECTED. Global events rebuild the tree, and while focused Update
 * turns gamepad and mouse input into selections, skipping locked subsets.
 */
using System;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.Main.UI.Helpers;
using SydaVio.Services;
using UnityEngine;
using SydaVio.UI.UISystem.Base;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow
{
	internal class UICharacterTasksControl : UIControl
	{
		/// <summary>
		/// Raised with no arguments at the end of every SelectTreeItem call.
		/// </summary>
		public const string EVENT_SUBTYPE_SELECTED = "EVENT_SUBTYPE_SELECTED";

		/// <summary>
		/// layoutParents and layouts are keyed by container name, and selectedIndexes by set name,
		/// so returning to a set restores the slot last chosen in it.
		/// </summary>
		private Dictionary<string, Transform> layoutParents = new Dictionary<string, Transform> ();
		private Dictionary<string, UITreeItem[]> layouts = new Dictionary<string, UITreeItem[]> ();
		private Dictionary<string, int> selectedIndexes = new Dictionary<string, int> ();

		private int m_Selected;
		/// <summary>
		/// Starts at -1 so the first selector-changed event with any non-negative index is not
		/// treated as a repeat.
		/// </summary>
		private int tabSelected = -1;
		private Image backgroundImage;
		private Text m_Header;

		public override void Awake ()
		{
			base.Awake ();


			m_Header = transform.FindChild ("_header/header-text").GetComponent<Text> ();

			backgroundImage = GetComponent<Image> ();

			// Must run before any UpdateTree or Update call, because slots stays null until
			// SelectLayout runs.
			InitLayouts ();

			// A repeat of the current tab index is ignored; otherwise the tree is rebuilt with the
			// stored index for the new set, or with slot 0 when the set was never visited.
			GlobalEvents.AttachToEvent ("EVENT_CHARACTER_TASK_MECH_SELECTOR_CHANGED", (eventName, objects) => {
				if ((int)objects [0] == tabSelected) {
					return;
				}
				tabSelected = (int)objects [0];

				string setName = GetControl<UICharacterTaskMechSelectorControl> ().GetSetName ();
				if (selectedIndexes.ContainsKey (setName)) {
					UpdateTree (selectedIndexes [setName]);	
				} else {
					UpdateTree ();
				}
			});

            // The index is saved first because UpdateTree with no argument calls
            // SelectTreeItem(0), which overwrites m_Selected before the old selection is restored.
            GlobalEvents.AttachToEvent("EVENT_PART_PROGRESS", (eventName, objects) => {
                int oldSelectedIndex = m_Selected;

                UpdateTree ();
                SelectTreeItem (oldSelectedIndex);
            });
            GlobalEvents.AttachToEvent("EVENT_PART_UNLOCKED", (eventName, objects) => {
                int oldSelectedIndex = m_Selected;

                UpdateTree ();
                SelectTreeItem (oldSelectedIndex);
            });

            GlobalEvents.AttachToEvent("EVENT_SUBTYPE_UNLOCKED", (eventName, objects) => {               
                int oldSelectedIndex = m_Selected;

                UpdateTree ();
                SelectTreeItem (oldSelectedIndex);
            });
		}

		public void InitLayouts ()
		{
            InitLayout (transform.FindChild ("wood"));
            InitLayout (transform.FindChild ("stone"));
			InitLayout (transform.FindChild ("iron"));
            InitLayout (transform.FindChild ("crystal"));
		}

		public void InitLayout (Transform t)
		{
			// Dictionary.Add throws on a repeated name, so each container can be registered only
			// once.
			layoutParents.Add (t.name, t);

			List<UITreeItem> list = new List<UITreeItem> ();
			// Only direct children whose name starts with "slot_" are kept, in sibling order, so
			// an array index equals a sibling index only when no other child comes before the
			// slots.
			for (int i = 0; i < t.childCount; ++i) {				
				if (t.GetChild (i).name.StartsWith ("slot_")) {
					list.Add (t.GetChild (i).gameObject.AddComponent<UITreeItem> ());
				}
			}

			layouts.Add (t.name, list.ToArray ());
		}

		public void SelectLayout (string name)
		{
			// Lowercasing lets a set name such as "Iron" match the "iron" container; a name with
			// no container makes layouts[name] throw.
			name = name.ToLower ();

			foreach (KeyValuePair<string, UITreeItem[]> pair in layouts) {
				CanvasGroup group = layoutParents [pair.Key].GetComponent<CanvasGroup> ();

				// Hidden containers stay active and are only made transparent and non-interactive
				// through their CanvasGroup.
				bool state = pair.Key == name;

				group.alpha = state ? 1 : 0;
				group.interactable = state;
				group.blocksRaycasts = state;
			}

			slots = layouts [name];
		}

		private UITreeItem[] slots;

		public void Update ()
		{
			if (!isFocus) {
				return;
			}

			// The d-pad checks run in sequence, so if two directions fire in one frame the later
			// one (down last) decides next.
			if (GameController.instance.inputService.IsGamepad ()) {
				GameObject next = null;

				if (GameController.instance.inputService.DPadLeftWasPressed ("herowindow"))
					next = slots [m_Selected].GetComponent<UINavHelper> ().left;
				if (GameController.instance.inputService.DPadRightWasPressed ("herowindow"))
					next = slots [m_Selected].GetComponent<UINavHelper> ().right;
				if (GameController.instance.inputService.DPadUpWasPressed ("herowindow"))
					next = slots [m_Selected].GetComponent<UINavHelper> ().up;
				if (GameController.instance.inputService.DPadDawnWasPressed ("herowindow"))
					next = slots [m_Selected].GetComponent<UINavHelper> ().down;

				if (GameController.instance.inputService.RightButtonWasPressed ("herowindow")) {
					Close ();
				}

				if (next != null) {
					// The neighbour must be a tree item of the current layout; any other object
					// gives -1 and is ignored.
					int index = Array.IndexOf (slots, next.GetComponent<UITreeItem> ());

					if (index > -1) {
						if (!GameController.Service<CharacterTaskService> ().IsLocked (GetControl<UICharacterTaskMechSelectorControl> ().GetSetName (), slots [index].id)) {
							AudioHelper.PostEvent ("Play_MenuPressButton");
							SelectTreeItem (index);
						}
					}
				}
			}

			if (Input.GetMouseButtonDown (0)) {
				int clickedTab = GetSlotIndexUnderCursor ();

				// The hit's sibling index is used as a slot index, and the range check discards
				// values beyond the current slots array.
				if (clickedTab > -1 && clickedTab < slots.Length) {
					if (!GameController.Service<CharacterTaskService> ().IsLocked (GetControl<UICharacterTaskMechSelectorControl> ().GetSetName (), slots [clickedTab].id)) {
						AudioHelper.PostEvent ("Play_MenuPressButton");
						SelectTreeItem (clickedTab);
					}					
				}
			}
		}

		public void Close ()
		{
            AudioHelper.PostEvent("Play_CloseWindow");
            mainWindow.SetActive(false);
		}

		private int GetSlotIndexUnderCursor ()
		{				

            PointerEventData eventData = new PointerEventData (EventSystem.current);
            eventData.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult> ();
            EventSystem.current.RaycastAll (eventData, results);

            for (int i = 0; i < results.Count; ++i) {
                int tabIndex = -1;
                        
                // A hit counts only when it is a "slot_" object whose grandparent is this control,
                // which means a slot sitting directly under one of the layout containers.
                if (results [i].gameObject.transform.parent.parent == this.transform && results [i].gameObject.transform.name.StartsWith("slot_")) {
                    tabIndex = results [i].gameObject.transform.GetSiblingIndex ();
                }
                        
                if (tabIndex > -1) {
                    return tabIndex;
                }
            }
            return -1;
		}

		public string GetSubSetName ()
		{
            // Valid only after UpdateTree has filled slots; before that slots is null.
            return slots[m_Selected].id;
		}

        public void UpdateTree (int select = -1)
        {
			string setName = GetControl<UICharacterTaskMechSelectorControl> ().GetSetName ();

			// The set name is lowercased for the path, so set "Stone" loads
			// "data/textures/icons/character-tree/stone_background.png".
			backgroundImage.sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite (
				string.Format ("data/textures/icons/character-tree/{0}_background.png", GetControl<UICharacterTaskMechSelectorControl> ().GetSetName().ToLower () )
			);

			SelectLayout (setName);

			for (int i = 0; i < slots.Length; ++i) {
				string subsetName = GameController.Service<CharacterTaskService> ().GetSubsetByIndex(GetControl<UICharacterTaskMechSelectorControl>().GetSetName(), i);

				// A null subset means the set has fewer subsets than this layout has slots, so the
				// extra slots are hidden.
				if (subsetName == null) {
					slots [i].gameObject.SetActive (false);
					continue;
				} else {
					slots [i].gameObject.SetActive (true);
				}

				slots[i].id = subsetName;
				slots [i].UpdateVisual (m_Selected == i);

				if (m_Selected == i) {					
					slots [i].SetIcon (GameController.Service<MechDetailService> ().GetIconOn (setName, subsetName, MechDetailService.DetailType.Head));
				} else {					
					slots [i].SetIcon (GameController.Service<MechDetailService> ().GetIconOff (setName, subsetName, MechDetailService.DetailType.Head));
				}
			}

			// Any negative select, including the default -1, falls back to slot 0.
			if (select > -1) {
				SelectTreeItem (select);
			} else {
				SelectTreeItem (0);
			}

			if (GameController.instance.inputService.IsGamepad ()) {
				SetupContextButtons (new string[]{ "dpad", "2" }
				, new string[]{ "_MENU_NAVIGATION", "_MENU_CLOSE" }
				, new UIContextButtonPanel.ContextButtonDelegate[]{ null, Close });
			} else {
				SetupContextButtons (new string[]{ "2"}
				, new string[]{"_MENU_CLOSE"}
				, new UIContextButtonPanel.ContextButtonDelegate[]{ Close });
			}

			m_Header.text = GetControl<UICharacterTaskMechSelectorControl> ().GetSetName ();
        }

		public void OnActivateTab ()
		{
            mainWindow.SetFocus(this);

			// Reopening the tab keeps the previous selection index instead of resetting it to 0.
			UpdateTree (m_Selected);
		}

		public void OnDeactivateTab ()
		{

		}

		public void SelectTreeItem (int idx)
		{
			string setName = GetControl<UICharacterTaskMechSelectorControl> ().GetSetName ();

			// The old index may be out of range for a newly chosen layout, so it is unhighlighted
			// only when it fits.
			if (m_Selected > -1 && m_Selected < slots.Length) {
				slots [m_Selected].UpdateVisual (false);
				slots [m_Selected].SetIcon (GameController.Service<MechDetailService> ().GetIconOff (setName, slots [m_Selected].id, MechDetailService.DetailType.Head));
			}

			// An out-of-range index becomes 0: with 5 slots, idx 7 and idx -2 both select slot 0.
			if (!(idx < slots.Length)) {
				idx = 0;
			}

			if (idx < 0) {
				idx = 0;
			}

			m_Selected = idx;

			slots [m_Selected].UpdateVisual (true);
			slots [m_Selected].SetIcon (GameController.Service<MechDetailService> ().GetIconOn (setName, slots [m_Selected].id, MechDetailService.DetailType.Head));

			selectedIndexes [GetControl<UICharacterTaskMechSelectorControl> ().GetSetName ()] = m_Selected;

			GlobalEvents.Execute (UICharacterTasksControl.EVENT_SUBTYPE_SELECTED);
		}

        public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks)
        {                     
			// Buttons are set up only while the main window is active, so calls made before it
			// opens leave the panel unchanged.
			if (mainWindow.isActiveAndEnabled) {
				GetControl<UIContextButtonPanel> ("content-buttons").SetupButtons (buttons, labels, callbacks);
			}
        }
	}
}
