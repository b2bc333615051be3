/*
 * Drives the camp window's recipe list. Awake builds pools of category headers and recipe rows
 * from template children of the parent, and a camp-tab event loads the recipes for the owner named
 * in that event. SetupItems rebuilds the rows grouped by category. Filter shows only the rows that
 * pass the current filter, together with their headers. MoveSelected keeps m_SelectedItem wrapped
 * inside the filtered list, refreshes row focus and the context buttons, and broadcasts the
 * selected recipe to the name, description, component and instrument controls. Mouse, keyboard and
 * gamepad input in Update all go through MoveSelected, Craft and NextFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using InControl;
using SydaVio.UI.UISystem.Base;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using SydaVio.Services;
using SydaVio.Services.Craft;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Core;
using SydaVio.UI.UISystem.HeroWindow;

namespace SydaVio.UI.UISystem.CampWindow
{

	class UICraftList : UIControl
	{

		/// <summary>
		/// Broadcast with the selected CraftRecipe as the first argument; every listener casts o[0]
		/// to CraftRecipe.
		/// </summary>
		public const string EVENT_CRAFT_RECIPE_SELECTED = "EVENT_CRAFT_RECIPE_SELECTED";

		ScrollRect m_ScrollRect;
		ObjectPool m_CraftItemPool;
		ObjectPool m_CraftCategoryPool;

		public override void Awake ()
		{
			base.Awake ();

			m_ScrollRect = transform.parent.GetComponent<ScrollRect>();
			// The "catpool" and "itempool" siblings each hold a template as their first child. The
			// row script is added to the template before Setup, so pooled copies carry
			// UICategoryItem or UIRecipeItem, which SetupItems and Filter later read through
			// GetComponent.
			m_CraftCategoryPool = transform.parent.Find("catpool").gameObject.AddComponent<ObjectPool>();
			transform.parent.Find("catpool").GetChild (0).gameObject.AddComponent<UICategoryItem>();
			m_CraftCategoryPool.Setup(transform.parent.Find("catpool").GetChild (0).gameObject, 5);

			m_CraftItemPool = transform.parent.Find("itempool").gameObject.AddComponent<ObjectPool>();
			transform.parent.Find("itempool").GetChild (0).gameObject.AddComponent<UIRecipeItem>();
			m_CraftItemPool.Setup(transform.parent.Find("itempool").GetChild (0).gameObject, 5);


			// Any inventory slot change re-runs MoveSelected(0) while the window is open, so row
			// focus and the craft button follow the new item counts.
			GlobalEvents.AttachToEvent("INVENTORY_SLOT_CHANGED", OnInventoryChanged);
			

			// The event's first argument is the owner name. After that owner's recipes load, the
			// list scrolls to the top and the selection is forced to the first row.
			GlobalEvents.AttachToEvent("EVENT_CAMP_TAB_CHANGED", 
				( s, o) => 
				{
					ChangeOwner(o[0] as string);
					ResetScroll();
					m_SelectedItem = 0;
					MoveSelected(0);
				});
		}

		/// <summary>
		/// In Unity's ScrollRect, a vertical normalized position of 1 is the top of the content.
		/// </summary>
		public void ResetScroll()
		{
			m_ScrollRect.verticalNormalizedPosition = 1f;
		}

		void ChangeOwner (string owner)
		{
			this.m_CurrentOwner = owner;
			// Reaches the list control registered on the camp window through the window service
			// and loads the owner's recipe database into it. SetupItems ends in Filter, so the
			// caller's selection reset runs after filtering.
			GameController.Service<UIWindowServices>().GetWindow<UICampWindow>().GetControl<UICraftList>().SetupItems(GameController.Service<CraftService>().GetDatabase(owner).GetRecipes() );
		}

		void OnInventoryChanged (string event_name, object[] param) 
		{
			if (mainWindow.gameObject.activeSelf == true) {
				MoveSelected (0);
			}
			
		}

		/// <summary>
		/// Crafts the selected filtered recipe only when the index is in range, so -1 or an empty
		/// list does nothing. On success, Filter re-runs with the current filter, which re-applies
		/// visibility and calls MoveSelected(0) to refresh focus and buttons.
		/// </summary>
		void Craft()
		{
			AudioHelper.PostEvent("Play_MenuPressButton");
			if (m_SelectedItem < m_FilteredItems.Count && m_SelectedItem >= 0) {
				if (GameController.Service<CraftService> ().Craft (m_FilteredItems [m_SelectedItem].GetComponent<UIRecipeItem> ().GetRecipe ()) == true) {
					Filter (m_CurrentFilter);
				}
			}
		}

		public void Close()
		{
			AudioHelper.PostEvent("Play_CloseWindow");
			mainWindow.SetActive (false);
		}

		/// <summary>
		/// Index into m_FilteredItems, not m_CurrentItems. -1 means nothing is selected, as when
		/// the filtered list is empty.
		/// </summary>
		int m_SelectedItem = -1;

		public void Update()
		{

			// A click selects the row under the cursor even without focus. The index is a
			// filtered-list index from GetSlotIndexUnderCursor.
			if (Input.GetMouseButtonDown (0)) {
				int index = GetSlotIndexUnderCursor ();
				if (index > -1) {
					AudioHelper.PostEvent("Play_MenuPressButton");
					m_SelectedItem = index;
					MoveSelected (0);
				}
			}

			if (isFocus) {
				// Arrow keys scroll to the new row here, because MoveSelected only scrolls by
				// itself when a gamepad is active. The D-pad branches below rely on that.
				if (GameController.instance.inputService.GetKeyDown(KeyCode.DownArrow, "UICampWindow")) {
					AudioHelper.PostEvent("Play_MenuPressButton");
					MoveSelected(1);
					if (m_SelectedItem > -1) {
						ScrollToTransform(m_FilteredItems[m_SelectedItem].GetComponent<RectTransform>());
					}
	
				}

				if (GameController.instance.inputService.GetKeyDown(KeyCode.UpArrow, "UICampWindow")) {
					AudioHelper.PostEvent("Play_MenuPressButton");
					MoveSelected(-1);
					if (m_SelectedItem > -1) {
						ScrollToTransform(m_FilteredItems[m_SelectedItem].GetComponent<RectTransform>());
					}
				}
				
				if (GameController.instance.inputService.DPadDawnWasPressed("UICampWindow")) {
					AudioHelper.PostEvent("Play_MenuPressButton");
					MoveSelected(1);
				}

				if (GameController.instance.inputService.DPadUpWasPressed("UICampWindow")) {
					AudioHelper.PostEvent("Play_MenuPressButton");
					MoveSelected(-1);
				}

				if (GameController.instance.inputService.RightButtonWasPressed("UICampWindow") || GameController.instance.inputService.GetKeyDown(KeyCode.Escape, "UICampWindow")) {
					AudioHelper.PostEvent("Play_CloseWindow");
					mainWindow.SetActive(false);
				}
				
				// On a gamepad the left and top face buttons craft and cycle the filter; on a
				// keyboard keys 4 and 1 do the same, matching the "4" and "1" ids given to the
				// context buttons.
				if ((GameController.instance.inputService.IsGamepad() && GameController.instance.inputService.LeftButtonWasPressed("UICampWindow")) || GameController.instance.inputService.GetKeyDown(KeyCode.Alpha4, "UICampWindow")) {
					Craft ();
				}

				if ((GameController.instance.inputService.IsGamepad() && GameController.instance.inputService.TopButtonWasPressed("UICampWindow")) || GameController.instance.inputService.GetKeyDown(KeyCode.Alpha1, "UICampWindow")) {
					AudioHelper.PostEvent("Play_MenuPressButton");
					NextFilter ();
				}
			}
		}

		/// <summary>
		/// Cycles through m_PossibleCategories in order, then back to "_FILTER_ALL". With
		/// categories [A, B]: from "_FILTER_ALL", IndexOf gives -1 and index becomes 0, so A; A
		/// goes to B; at B the index 1 reaches Count-1, so "_FILTER_ALL". With no categories, -1
		/// &gt;= -1 keeps "_FILTER_ALL".
		/// </summary>
		public void NextFilter()
		{
			AudioHelper.PostEvent("Play_MenuPressButton");
			int index = m_PossibleCategories.IndexOf (m_CurrentFilter);
			if (index >= m_PossibleCategories.Count - 1) {
				Filter ("_FILTER_ALL");
			} else {
				index++;
				Filter (m_PossibleCategories[index]);
			}
			m_SelectedItem = 0;
			MoveSelected (0);

			m_ScrollRect.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;

		}

		/// <summary>
		/// Wraps only one step past either end, so callers pass -1, 0 or 1. With 3 rows, selected 2
		/// plus 1 gives 3, which wraps to 0; selected 0 minus 1 gives -1, which wraps to 2. A -1
		/// selection is treated as 0 first, so MoveSelected(0) after a reset selects the first row.
		/// </summary>
		public void MoveSelected(int delta)
		{
			// With no filtered rows it returns before the context buttons and the selection event,
			// so those keep their previous state.
			if (m_FilteredItems.Count == 0) {
				m_SelectedItem = -1;
				return;
			}

			if (m_SelectedItem < 0) {
				m_SelectedItem = 0;
			}

			m_SelectedItem += delta;

			if (m_SelectedItem < 0) {
				m_SelectedItem = m_FilteredItems.Count - 1;
			}
			
			if (m_SelectedItem >= m_FilteredItems.Count) {
				m_SelectedItem = 0;
			}

			// Only filtered rows get focus and Refresh. Hidden rows in m_CurrentItems keep
			// whatever focus they last had.
			for (int i = 0; i < m_FilteredItems.Count; i++) {
				m_FilteredItems[i].GetComponent<UIRecipeItem>().SetFocus( m_SelectedItem == i );
				m_FilteredItems[i].GetComponent<UIRecipeItem>().Refresh ();
			}

			UpdateContextButtons ();

			GlobalEvents.Execute(UICraftList.EVENT_CRAFT_RECIPE_SELECTED, m_FilteredItems[m_SelectedItem].GetComponent<UIRecipeItem>().GetRecipe () );

			// Gamepad navigation scrolls automatically here; keyboard arrows scroll in Update.
			if (GameController.instance.inputService.IsGamepad()) {
				ScrollToTransform (m_FilteredItems [m_SelectedItem].GetComponent<RectTransform>());
			}
		}

		/// <summary>
		/// Every row and header fetched from the pools for the current owner. Reset returns them
		/// all.
		/// </summary>
		List<GameObject> m_CurrentItems = new List<GameObject>();
		List<GameObject> m_CurrentCategories = new List<GameObject>();

		/// <summary>
		/// Deactivates each pooled row and header and returns it to its pool, then clears the
		/// category and filter state so SetupItems starts empty.
		/// </summary>
		public void Reset()
		{
			for (int i = 0; i < m_CurrentItems.Count; i++) {
				m_CurrentItems[i].SetActive( false );
				m_CraftItemPool.Release ( m_CurrentItems[i] );
			}

			m_CurrentItems.Clear ();
			
			for (int i = 0; i < m_CurrentCategories.Count; i++) {
				m_CurrentCategories[i].SetActive( false );
				m_CraftCategoryPool.Release ( m_CurrentCategories[i] );
			}
			
			m_CurrentCategories.Clear ();

			this.m_PossibleCategories.Clear ();
			this.m_FilteredItems.Clear ();
			m_CurrentFilter = "_FILTER_ALL";
		}

		/// <summary>
		/// Drops invisible recipes and collects categories in first-seen order. For each category
		/// it fetches a header, then rows for that category's recipes, so m_CurrentItems is grouped
		/// by category. Example: X(A), Y(B), Z(A) gives categories [A, B] and items [X, Z, Y].
		/// </summary>
		public void SetupItems(CraftRecipe[] recipes)
		{
			Reset ();

			recipes = recipes.Where (x => x.IsVisible()).ToArray ();


			m_PossibleCategories = recipes.Select (x => x.GetCategory()).Distinct().ToList ();

			for (int c = 0; c < m_PossibleCategories.Count; c++) {
				GameObject obj = m_CraftCategoryPool.Fetch (true);
				obj.transform.SetParent (this.transform);
				obj.transform.localPosition = Vector3.zero;

				obj.GetComponent<UICategoryItem>().Setup( m_PossibleCategories[c] );

				for (int i = 0; i < recipes.Length; i++) {
					if (recipes[i].GetCategory() == m_PossibleCategories[c]) {
						GameObject objName = m_CraftItemPool.Fetch (true);
						objName.transform.SetParent (this.transform);
						objName.transform.localPosition = Vector3.zero;
						objName.GetComponent<UIRecipeItem>().Setup ( recipes[i] );
						
						
						m_CurrentItems.Add (objName);
					}
				}
				
				m_CurrentCategories.Add ( obj );
			}
			Filter ("_FILTER_ALL");
		}


		/// <summary>
		/// Rows of m_CurrentItems that passed the last Filter, in the same order. Every selection
		/// index refers to this list.
		/// </summary>
		List<GameObject> m_FilteredItems = new List<GameObject>();

		/// <summary>
		/// Keeps rows whose IsPassFilter accepts the name and records their categories. It then
		/// activates exactly those rows and the headers of categories with at least one visible
		/// row. The closing MoveSelected(0) keeps the old index when it is still in range and
		/// otherwise wraps to 0.
		/// </summary>
		public void Filter(string filterName)
		{
			m_FilteredItems.Clear ();

			List<string> m_VisibleCategories = new List<string> ();
			for (int i = 0; i < m_CurrentItems.Count; i++) {
				if (m_CurrentItems[i].GetComponent<UIRecipeItem>().IsPassFilter(filterName)) {
					m_FilteredItems.Add (m_CurrentItems[i]);

					if (m_VisibleCategories.IndexOf (m_CurrentItems[i].GetComponent<UIRecipeItem>().GetCategory ()) < 0) {
						m_VisibleCategories.Add (m_CurrentItems[i].GetComponent<UIRecipeItem>().GetCategory ());
					}
				}
			}

			for (int i = 0; i < m_CurrentItems.Count; i++) {
				if (m_FilteredItems.IndexOf(m_CurrentItems[i]) > -1) {
					m_CurrentItems[i].SetActive (true);
				} else {
					m_CurrentItems[i].SetActive (false);
				}
			}

			for (int i = 0; i < m_CurrentCategories.Count; i++) {
				if (m_VisibleCategories.Contains (m_CurrentCategories[i].GetComponent<UICategoryItem>().GetCategory () )) {
					m_CurrentCategories[i].SetActive (true);
				} else {
					m_CurrentCategories[i].SetActive (false);
				}
			}

			m_CurrentFilter = filterName;

			MoveSelected (0);
		}
		/// <summary>
		/// Distinct categories of visible recipes in first-seen order. NextFilter cycles through
		/// them, and more than one adds the filter context button.
		/// </summary>
		List<string> m_PossibleCategories = new List<string> ();
		string m_CurrentFilter = "_FILTER_ALL";
		string m_CurrentOwner = "";

		/// <summary>
		/// Builds vertical spans as position.y ± half the rect height for the child (passed through
		/// Mathf.Abs) and for the scroll view. Returns true only when both child edges lie strictly
		/// inside the view's span.
		/// </summary>
		public bool IsScrollVisibleTransform( Transform childTransform )
		{
			RectTransform child = childTransform.GetComponent<RectTransform> ();
			float cTop = Mathf.Abs(child.position.y - (child.rect.height / 2.0f));
			float cBottom = Mathf.Abs(child.position.y + (child.rect.height / 2.0f));

			RectTransform scroll = m_ScrollRect.GetComponent<RectTransform> ();
			float height = scroll.rect.height;
			float sTop = scroll.position.y - (height / 2.0f);
			float sBottom = scroll.position.y + (height / 2.0f);

			return ((cBottom > sTop && cBottom < sBottom) && ( cTop > sTop && cTop < sBottom));
		}

		/// <summary>
		/// Shifts the local position from the pivot to the rect centre, then converts it to world
		/// space through the parent. Example: pivot y 1 and height 40 give an offset of (0.5-1)*40
		/// = -20, the centre 20 units below a top-edge pivot.
		/// </summary>
		Vector3 GetWidgetWorldPoint(RectTransform target)
		{
			Vector3 pivotOffset = new Vector3((0.5f - target.pivot.x) * target.rect.size.x, (0.5f - target.pivot.y) * target.rect.size.y, 0.0f);
			Vector3 localPosition = target.localPosition + pivotOffset;
			return target.parent.TransformPoint(localPosition);
		}

		Vector3 GetWorldPointInWidget(RectTransform target, Vector3 worldPoint) 
		{
			return target.InverseTransformPoint(worldPoint);
		}

		/// <summary>
		/// Takes the target's centre relative to the view's centre in the view's local space,
		/// zeroes axes the ScrollRect can't scroll, and divides by content size minus view size,
		/// the distance a 0..1 normalized change spans. Example: content 1000, view 400, target 150
		/// below centre gives offset.y = 150 and 150/600 = 0.25, so y drops by 0.25 and scrolls
		/// down.
		/// </summary>
		public void ScrollToTransform( RectTransform target )
		{

			Vector3 widgetCornerWorld = GetWidgetWorldPoint(target);
			Vector3 widgetCornerScroll = GetWorldPointInWidget(m_ScrollRect.GetComponent<RectTransform>(), widgetCornerWorld);
			
			Vector3 viewCornerWorld = GetWidgetWorldPoint(m_ScrollRect.GetComponent<RectTransform>());
			Vector3 viewCornerScroll = GetWorldPointInWidget(m_ScrollRect.GetComponent<RectTransform>(), viewCornerWorld);

			Vector3 offset = viewCornerScroll - widgetCornerScroll;
			offset.z = 0f;

			if (!m_ScrollRect.horizontal)
				offset.x = 0f;

			if (!m_ScrollRect.vertical)
				offset.y = 0f;
			
			// Calculate the scroll offset
			var constraintOffset = new Vector2(
				offset.x / (this.GetComponent<RectTransform> ().rect.size.x - m_ScrollRect.GetComponent<RectTransform> ().rect.size.x),
				offset.y / (this.GetComponent<RectTransform> ().rect.size.y - m_ScrollRect.GetComponent<RectTransform> ().rect.size.y)
				);

			Vector2 normalizedPosition = m_ScrollRect.normalizedPosition - constraintOffset;

			// Restricted movement types keep positions in 0..1, so the result is clamped unless
			// movement is Unrestricted.
			if (m_ScrollRect.movementType != ScrollRect.MovementType.Unrestricted)
			{
				normalizedPosition.x = Mathf.Clamp01(normalizedPosition.x);
				normalizedPosition.y = Mathf.Clamp01(normalizedPosition.y);
			}
		
			// Apply the movement
			m_ScrollRect.normalizedPosition = normalizedPosition;
		}

		/// <summary>
		/// forceZero jumps to the top. Otherwise it returns if the child is already visible, else
		/// turns the child's anchored top and bottom, less the layout's top padding, into positions
		/// relative to the height of the view's first child. Example: height 500, cTop 300, cBottom
		/// 340 give 0.4 and 0.32; cBottom is not under 250, so the smaller value 0.32 is used.
		/// </summary>
		public void ScrollToTransform2( Transform childTransform, bool forceZero = false)
		{
			if (forceZero) {
				m_ScrollRect.verticalNormalizedPosition = 1f;
			} else {
				if (IsScrollVisibleTransform (childTransform) == true) {
					return;
				} else {

					RectTransform child = childTransform.GetComponent<RectTransform> ();
					RectTransform scroll = m_ScrollRect.GetComponent<RectTransform> ();
					float height = scroll.GetChild(0).GetComponent<RectTransform> ().rect.height;
					float cTop = Mathf.Abs(child.anchoredPosition.y - (child.rect.height / 2.0f)) - this.GetComponent<VerticalLayoutGroup> ().padding.top;
					float cBottom = Mathf.Abs(child.anchoredPosition.y + (child.rect.height / 2.0f)) - this.GetComponent<VerticalLayoutGroup> ().padding.top;

					float clmpTop = Mathf.Clamp01( 1.0f - (cTop / height) );
					float clmpBottom = Mathf.Clamp01( 1.0f - (cBottom / height) );

					float clmp = 0;


					if (cBottom < (height / 2.0f)) {
						clmp = Mathf.Max (clmpTop, clmpBottom);
					} else {
						clmp = Mathf.Min (clmpTop, clmpBottom);
					}




					m_ScrollRect.verticalNormalizedPosition = clmp;

					return;	
				}
			}


		}

		/// <summary>
		/// Raycasts all UI at the mouse and returns the filtered index of the first hit that is
		/// exactly a row GameObject. Hits on a row's children don't match, because IndexOf compares
		/// objects.
		/// </summary>
		int GetSlotIndexUnderCursor()
		{
			List<RaycastResult> result = new List<RaycastResult> ();
			var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
			
			eventDataCurrentPosition.position = Input.mousePosition;
			
			EventSystem.current.RaycastAll(eventDataCurrentPosition, result);


			for (int i = 0; i < result.Count; i++) {
				int index = m_FilteredItems.IndexOf(result[i].gameObject);

				if (index > -1) {
					return index;
				}
			}

			return -1;
		}

		/// <summary>
		/// flag is true when the selected recipe can be crafted at least once. Buttons are rebuilt
		/// only while focused, and the filter button appears only with more than one category.
		/// Button ids, labels and callbacks pair up by array position.
		/// </summary>
		void UpdateContextButtons()
		{
			bool flag = false;
			if (m_SelectedItem > -1 && m_SelectedItem < m_FilteredItems.Count) {
				if (m_FilteredItems [m_SelectedItem].GetComponent<UIRecipeItem> ().GetRecipe ().GetPossibleCraftCount () > 0)
					flag = true;
			} 


			if (this.isFocus) {
				if (flag == true) {

					if (m_PossibleCategories.Count > 1) {
						SetupContextButtons (new string[] { "1", "4", "2" },
							new string[] { 
								string.Format("{0}: {1}", 
									T._("_FILTER"),
									T._(m_CurrentFilter)),
								"_MENU_CRAFT", "_MENU_CLOSE" }, 
							new UIContextButtonPanel.ContextButtonDelegate[] { NextFilter, Craft, Close } );
						
					} else {
						SetupContextButtons (new string[] { "4", "2" },
							new string[] { 
								"_MENU_CRAFT", "_MENU_CLOSE" }, 
							new UIContextButtonPanel.ContextButtonDelegate[] { Craft, Close }  );
					}
					
					
				} else {
					if (m_PossibleCategories.Count > 1) {
						SetupContextButtons (new string[] { "1", "2" },
							new string[] { 
								string.Format("{0}: {1}", 
									T._("_FILTER"),
									T._(m_CurrentFilter)),
								"_MENU_CLOSE" }, 
							new UIContextButtonPanel.ContextButtonDelegate[] { NextFilter, Close } );
						
					} else {
						SetupContextButtons ( new string[] { "2" },
							new string[] { 
								"_MENU_CLOSE" }, 
							new UIContextButtonPanel.ContextButtonDelegate[] { Close }  );
					}
				}
			}


		}

		/// <summary>
		/// Looks up the "content-buttons" child control and does nothing if it isn't found.
		/// </summary>
		public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks= null)
		{
			UIContextButtonPanel panel = this.GetControl<UIContextButtonPanel>("content-buttons");
			if (panel != null) {
				panel.SetupButtons (buttons, labels, callbacks);
			}
		}

		/// <summary>
		/// Gaining focus sets the vertical position to 0, the bottom, and rebuilds the buttons.
		/// Losing focus leaves the buttons as they are.
		/// </summary>
		public override void SetFocus (bool flag)
		{
			base.SetFocus(flag);

			if (flag == true) {
				m_ScrollRect.verticalNormalizedPosition = 0f;
				UpdateContextButtons ();
			}
		}


	}


}
