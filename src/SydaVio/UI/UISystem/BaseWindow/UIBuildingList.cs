/*
 * Keeps the scrollable list of buildings in the base window and the index of the selected row.
 * Rows are taken from an ObjectPool and rebuilt by Refresh or SetupItems. Every selection change
 * goes through MoveSelected, which wraps the index, repaints all rows, rebuilds the context
 * buttons and raises EVENT_BUILD_SELECTED so the name, description and required-components
 * controls follow. Input is read in Update: a mouse click selects the row under the cursor at any
 * time, while keys and gamepad move, build and close only while the list has focus, each read
 * tagged with the UIBaseWindow input layer.
 */
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Services;
using SydaVio.Services.Base;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.BaseWindow {
    internal class UIBuildingList : UIControl {
        /// <summary>
        /// Raised with a single argument, the selected recipe name as a string; listeners cast
        /// objects[0] to string.
        /// </summary>
        public const string EVENT_BUILD_SELECTED = "EVENT_BUILD_SELECTED";

        private ScrollRect m_ScrollRect;
        private ObjectPool m_ItemPool;

        /// <summary>
        /// Rows currently shown, in display order; m_SelectedItem indexes into this list.
        /// </summary>
        List<GameObject> m_CurrentItems = new List<GameObject>();       

        /// <summary>
        /// -1 means no selection; MoveSelected replaces it with 0 as soon as any rows exist.
        /// </summary>
        int m_SelectedItem = -1;

        public override void Awake() {
            base.Awake();

            // The ScrollRect sits on this panel's parent, and ScrollToTransform treats this panel
            // as the scrolled content.
            m_ScrollRect = transform.parent.GetComponent<ScrollRect>();
            m_ItemPool = transform.parent.Find("itempool").gameObject.AddComponent<ObjectPool>();
            // The template, the first child of itempool, gets UIBuildingItem before the pool is
            // set up from it, because every row is later read through
            // GetComponent<UIBuildingItem>.
            transform.parent.Find("itempool").GetChild(0).gameObject.AddComponent<UIBuildingItem>();
            m_ItemPool.Setup(transform.parent.Find("itempool").GetChild(0).gameObject, 5);


            GlobalEvents.AttachToEvent("INVENTORY_SLOT_CHANGED", OnInventoryChanged);
        }

        void OnInventoryChanged(string event_name, object[] param) {
            // Reacts only while the window is shown. MoveSelected(0) keeps the selection but
            // repaints every row's counts and re-sends the selection event, so required-item
            // amounts follow inventory changes.
            if (mainWindow.gameObject.activeSelf) {
                MoveSelected(0);
            }
        }

        void Build() {
            AudioHelper.PostEvent("Play_MenuPressButton");

            // Returns on an empty list or an out-of-range index before any row is touched; the
            // click sound has already played by then.
            if (m_SelectedItem >= m_CurrentItems.Count || m_SelectedItem < 0) {
                return;
            }

            bool enabled = GameController.Service<PlayerBaseService>().CanBuild(
                    m_CurrentItems[m_SelectedItem].GetComponent<UIBuildingItem>().GetBuilding()
                );

            if (enabled) {
                GameController.Service<PlayerBaseService>().Build(
                    m_CurrentItems[m_SelectedItem].GetComponent<UIBuildingItem>().GetBuilding()
                );

                // Refresh rebuilds every row because counts and availability change after
                // building, and it keeps the selected index.
                Refresh();
            }
        }

        public void Close() {                        
            AudioHelper.PostEvent("Play_CloseWindow");
            mainWindow.SetActive(false);            
        }

        public void Update() {

            // Find curor focus
            if (Input.GetMouseButtonDown(0)) {
                // Handled even without focus: a click on a row selects it directly, and
                // MoveSelected(0) then applies that choice.
                int slotIndex = GetSlotIndexUnderCursor();
                if (slotIndex > -1) {
                    m_SelectedItem = slotIndex;
                    AudioHelper.PostEvent("Play_MenuPressButton");
                    MoveSelected(0);
                }
            }

            if (isFocus) {
                if (GameController.instance.inputService.GetKeyDown(KeyCode.DownArrow, UIBaseWindow.inputlayer)) {
                    MoveSelected(1);
                    AudioHelper.PostEvent("Play_MenuPressButton");
                    if (m_SelectedItem >= 0) {
                        // Arrow keys scroll the new row into view here; for the D-pad,
                        // MoveSelected does the scrolling when IsGamepad is true.
                        ScrollToTransform(m_CurrentItems[m_SelectedItem].GetComponent<RectTransform>());
                    }
                }

                if (GameController.instance.inputService.GetKeyDown(KeyCode.UpArrow, UIBaseWindow.inputlayer)) {
                    MoveSelected(-1);
                    AudioHelper.PostEvent("Play_MenuPressButton");
                    if (m_SelectedItem >= 0) {
                        ScrollToTransform(m_CurrentItems[m_SelectedItem].GetComponent<RectTransform>());
                    }
                }

                if (GameController.instance.inputService.DPadDawnWasPressed(UIBaseWindow.inputlayer)) {
                    MoveSelected(1);
                    AudioHelper.PostEvent("Play_MenuPressButton");                    
                }

                if (GameController.instance.inputService.DPadUpWasPressed(UIBaseWindow.inputlayer)) {
                    MoveSelected(-1);
                    AudioHelper.PostEvent("Play_MenuPressButton");                    
                }

                if (GameController.instance.inputService.RightButtonWasPressed(UIBaseWindow.inputlayer) ||
                        GameController.instance.inputService.GetKeyDown(KeyCode.Escape, UIBaseWindow.inputlayer)) {
                    Close();
                }
                
                // && binds tighter than ||, so this reads as (gamepad and bottom button) or key 4,
                // and the 4 key builds whether or not a gamepad is in use.
                if (GameController.instance.inputService.IsGamepad() && GameController.instance.inputService.BottomButtonWasPressed(UIBaseWindow.inputlayer) ||
                    GameController.instance.inputService.GetKeyDown(KeyCode.Alpha4, UIBaseWindow.inputlayer)) {
                    Build();
                }
            }
        }

        /// <summary>
        /// Selects the row whose recipe equals item; if no row matches, the selection is left
        /// unchanged and no event is raised.
        /// </summary>
        public void SelectItem(string item) {
            for (int i = 0; i < m_CurrentItems.Count; i++) {
                if (item == m_CurrentItems[i].GetComponent<UIBuildingItem>().GetBuilding()) {
                    m_SelectedItem = i;
                    MoveSelected(0);
                    return;
                }
            }
        }

        /// <summary>
        /// Moves the selection by delta with wrap-around and pushes the result to the rows, the
        /// buttons and the listeners; a delta of 0 just re-applies the current choice.
        /// </summary>
        public void MoveSelected(int delta) {            
            if (m_CurrentItems.Count == 0) {
                m_SelectedItem = -1;
                return;
            }

            // With no selection, any move starts from row 0: delta 0 picks the first row and delta
            // -1 wraps to the last.
            if (m_SelectedItem < 0) {
                m_SelectedItem = 0;
            }

            m_SelectedItem += delta;

            
            // Wraps both ways: with 5 rows, 4 + 1 becomes 0 and 0 - 1 becomes 4. A stale index
            // past the end, such as 6 after the list shrank to 4 rows, also falls back to 0.
            if (m_SelectedItem < 0) {
                m_SelectedItem = m_CurrentItems.Count - 1;
            }
            
            if (m_SelectedItem >= m_CurrentItems.Count) {
                m_SelectedItem = 0;
            }

            for (int i = 0; i < m_CurrentItems.Count; i++) {
                m_CurrentItems[i].GetComponent<UIBuildingItem>().SetFocus(m_SelectedItem == i);
                // Every row is refreshed, not only the rows whose focus changed, so buildability
                // colours and counts are rechecked on every move.
                m_CurrentItems[i].GetComponent<UIBuildingItem>().Refresh();
            }

            UpdateContextButtons();
            
            GlobalEvents.Execute(EVENT_BUILD_SELECTED, new object[] {
                m_CurrentItems[m_SelectedItem].GetComponent<UIBuildingItem>().GetBuilding()
            });

            // On a gamepad every selection change scrolls the row into view; otherwise only the
            // arrow-key branches in Update scroll.
            if (GameController.instance.inputService.IsGamepad()) {
                ScrollToTransform(m_CurrentItems[m_SelectedItem].GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// Hides every row and returns it to the pool, then empties the list; m_SelectedItem is
        /// left as it was.
        /// </summary>
        public void Reset() {
            for (int i = 0; i < m_CurrentItems.Count; i++) {
                m_CurrentItems[i].gameObject.SetActive(false);
                m_ItemPool.Release(m_CurrentItems[i]);
            }

            m_CurrentItems.Clear();
        }

        public void Refresh() {
            int safeSelection = m_SelectedItem;
            Reset();
            
            // The recipe list comes from PlayerBaseManager, while each row reads its texts and
            // counts from PlayerBaseService.
            string[] buildings = GameController.Service<PlayerBaseManager>().GetAvailableBuildings(false);

            for (int i = 0; i < buildings.Length; i++) {
                GameObject gameObject = m_ItemPool.Fetch(true);
                // With worldPositionStays set to false, the row keeps its local layout when
                // reparented; zeroing the position leaves placement to the panel's layout.
                gameObject.transform.SetParent(this.transform, false);
                gameObject.transform.localPosition = Vector3.zero;

                gameObject.GetComponent<UIBuildingItem>().Setup(buildings[i]);

                m_CurrentItems.Add(gameObject);
            }

            // The old index is put back, so the same position stays selected after the rebuild; if
            // the list got shorter, MoveSelected wraps the index to 0.
            m_SelectedItem = safeSelection;

            MoveSelected(0);
        }

        /// <summary>
        /// Same as Refresh, but with a recipe list supplied by the caller.
        /// </summary>
        public void SetupItems(string[] buildings) {
            Reset();

            for (int i = 0; i < buildings.Length; i++) {
                GameObject gameObject = m_ItemPool.Fetch(true);
                gameObject.transform.SetParent(this.transform, false);
                gameObject.transform.localPosition = Vector3.zero;                

                gameObject.GetComponent<UIBuildingItem>().Setup(buildings[i]);

                m_CurrentItems.Add(gameObject);
            }

            MoveSelected(0);
        }      

        /// <summary>
        /// Compares world-space y values: the absolute values of the child's y minus and plus half
        /// its height must both lie strictly between the ScrollRect's y minus and plus half its
        /// height.
        /// </summary>
        public bool IsScrollVisibleTransform(Transform childTransform) {
            RectTransform childRectTransform = childTransform.GetComponent<RectTransform>();

            float childCenterY = Mathf.Abs(childRectTransform.position.y - childRectTransform.rect.height / 2);
            float childBotY = Mathf.Abs(childRectTransform.position.y + childRectTransform.rect.height / 2);

            RectTransform m_RectTransform = m_ScrollRect.GetComponent<RectTransform>();
            float parentHeight = m_RectTransform.rect.height;

            float parentTopY = m_RectTransform.position.y - parentHeight / 2f;
            float parentBottomY = m_RectTransform.position.y + parentHeight / 2f;

            return (childBotY > parentTopY && childBotY < parentBottomY) &&
              (childCenterY > parentTopY && childCenterY < parentBottomY);
        }    

        /// <summary>
        /// Returns the world position of the rect's centre whatever its pivot: for a rect 100 high
        /// with pivot y 0, the offset is +50, which moves the point from the bottom edge to the
        /// middle.
        /// </summary>
        private Vector3 GetWidgetWorldPoint(RectTransform target) {
            Vector3 pivotOffset = new Vector3(
                (0.5f - target.pivot.x) * target.rect.size.x,
                (0.5f - target.pivot.y) * target.rect.size.y,
                0f);
            Vector3 localPosition = target.localPosition + pivotOffset;

            return target.parent.TransformPoint(localPosition);
        }

        private Vector3 GetWorldPointInWidget(RectTransform target, Vector3 worldPoint) {
            return target.InverseTransformPoint(worldPoint);
        }


        public void ScrollToTransform(RectTransform target)
        {

            // Both centres are expressed in the ScrollRect's local space, so offset is how far the
            // target centre must move to sit on the view centre.
            Vector3 viewLocal = GetWorldPointInWidget(m_ScrollRect.GetComponent<RectTransform>(), GetWidgetWorldPoint(target));
            Vector3 centerLocal =
              GetWorldPointInWidget(m_ScrollRect.GetComponent<RectTransform>(),
                                    GetWidgetWorldPoint(m_ScrollRect.GetComponent<RectTransform>()));
            Vector3 offset = centerLocal - viewLocal;
            offset.z = 0.0f;

            if (!m_ScrollRect.horizontal) {
                offset.x = 0.0f;
            }
            if (!m_ScrollRect.vertical) {
                offset.y = 0.0f;
            }

            // Converts pixels into normalized scroll units over the scrollable range: with content
            // 600 high, a view 200 high and offset.y 100, the step is 100 / 400 = 0.25.
            var normalizedOffset = new Vector2(offset.x / (GetComponent<RectTransform>().rect.size.x - m_ScrollRect.GetComponent<RectTransform>().rect.size.x),
                                                   offset.y / (GetComponent<RectTransform>().rect.size.y - m_ScrollRect.GetComponent<RectTransform>().rect.size.y));


            Vector2 scrollPosition = m_ScrollRect.normalizedPosition - normalizedOffset;
            // Only Unrestricted scrolling may move past the ends; the other movement types are
            // clamped to the range 0 to 1.
            if (m_ScrollRect.movementType != ScrollRect.MovementType.Unrestricted)
            {
                scrollPosition.x = Mathf.Clamp01(scrollPosition.x);
                scrollPosition.y = Mathf.Clamp01(scrollPosition.y);
            }
            m_ScrollRect.normalizedPosition = scrollPosition;
        }

        /// <summary>
        /// A vertical-only variant of scrolling. forceZero jumps to the top (1); a row already
        /// inside the view is left alone; otherwise the position is computed from anchoredPosition
        /// against the content height.
        /// </summary>
        public void ScrollToTransform2(Transform childTransform, bool forceZero = false) {
            if (forceZero) {
                m_ScrollRect.verticalNormalizedPosition = 1.0f;
                return;
            }

            if (IsScrollVisibleTransform(childTransform)) {
                return;
            }

            RectTransform childRectTransform = childTransform.GetComponent<RectTransform>();

            RectTransform m_RectTransform = m_ScrollRect.GetComponent<RectTransform>();

            // Content height is read from the first child of the ScrollRect's object.
            float contentHeight = m_RectTransform.GetChild(0).GetComponent<RectTransform>().rect.height;
            // Edges are measured from the top of the content, less the layout group's top padding.
            float childTopY = Mathf.Abs(childRectTransform.anchoredPosition.y - childRectTransform.rect.height / 2) - this.transform.GetComponent<VerticalLayoutGroup>().padding.top;
            float childBotY = Mathf.Abs(childRectTransform.anchoredPosition.y + childRectTransform.rect.height / 2) - this.transform.GetComponent<VerticalLayoutGroup>().padding.top;


            // Each edge becomes a normalized position, with 1 at the top: with content 1000 high,
            // a top edge at 200 and a bottom edge at 300, these are 0.8 and 0.7.
            float normalizedTell = Mathf.Clamp01(1.0f - childTopY / contentHeight);
            float normalizeBot = Mathf.Clamp01(1.0f - childBotY / contentHeight);

            float normVal;
            // Rows in the upper half take the larger value and lower rows the smaller one; in the
            // example 300 < 500, so 0.8 is used.
            if (childBotY < contentHeight / 2) {
                normVal = Mathf.Max(normalizedTell, normalizeBot);
            }
            else {
                normVal = Mathf.Min(normalizedTell, normalizeBot);
            }
            m_ScrollRect.verticalNormalizedPosition = normVal;
        }

        /// <summary>
        /// Raycasts all UI under the mouse and returns the index of the first hit that is itself a
        /// row root; hits on a row's icon or text are passed over, and -1 means no row was hit.
        /// </summary>
        int GetSlotIndexUnderCursor() {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);

            for (int i = 0; i < results.Count; i++) {
                int slotIndex = m_CurrentItems.IndexOf(results[i].gameObject);
                if (slotIndex > -1) {
                    return slotIndex;
                }
            }
            return -1;
        }

        private void UpdateContextButtons() {
            bool enabled = false;

            // The buttons fall back to close-only when the index is out of range or the recipe
            // cannot be built now.
            if (m_SelectedItem > -1 && m_SelectedItem < m_CurrentItems.Count) {
                enabled = GameController.Service<PlayerBaseService>().CanBuild(
                    m_CurrentItems[m_SelectedItem].GetComponent<UIBuildingItem>().GetBuilding()
                );
            }

            // Without focus the buttons are left as they were; SetFocus rebuilds them on regaining
            // focus.
            if (isFocus) {
                if (enabled) {
                    string recipe = m_CurrentItems[m_SelectedItem].GetComponent<UIBuildingItem>().GetBuilding();
                    
                    // The label depends on the type of the recipe's next sequence item: "build"
                    // shows _MENU_BUILD, and any other type shows _MENU_UPGRADE.
                    bool isBuildRecipe = GameController.Service<PlayerBaseManager>().GetSequenceByName(recipe).GetNextItem(true).type == "build";
                    
                    // Ids, labels and callbacks pair up by index.
                    SetupContextButtons(
                        new string[] { "3", "2" },
                        new string[] { isBuildRecipe ? "_MENU_BUILD" : "_MENU_UPGRADE", "_MENU_CLOSE" },
                        new UIContextButtonPanel.ContextButtonDelegate[] { Build, Close }
                    );
                } else {
                    SetupContextButtons(
                        new string[] { "2" },
                        new string[] { "_MENU_CLOSE" },
                        new UIContextButtonPanel.ContextButtonDelegate[] { Close }
                    );
                }
            }
        }

        
        /// <summary>
        /// Passes the arrays to the panel found at content-buttons; if GetControl finds no panel,
        /// nothing happens.
        /// </summary>
        public void SetupContextButtons(string[] buttons, string[] labels, UIContextButtonPanel.ContextButtonDelegate[] callbacks = null) {
            UIContextButtonPanel buttonPanel = GetControl<UIContextButtonPanel>("content-buttons");            

            if (buttonPanel != null) {
                buttonPanel.SetupButtons(buttons, labels, callbacks);
            }
        }
        
        public override void SetFocus(bool flag) {
            base.SetFocus(flag);
            if (flag) {                
                // Gaining focus sets vertical scroll to 0, the bottom end of a Unity ScrollRect.
                m_ScrollRect.verticalNormalizedPosition = 0.0f;
                UpdateContextButtons();
            }
        }
    }
}
