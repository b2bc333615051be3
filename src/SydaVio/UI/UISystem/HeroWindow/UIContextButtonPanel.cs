/*
 * Shows a row of hint buttons, one per child of this panel, each with an input icon from
 * InputService and a translated label. It fires a per-button callback on a mouse click. Awake
 * gathers the children and Reset hides them, and SetupButtons does nothing until Awake has filled
 * the button array. Each frame without a gamepad, Update raycasts under the mouse, highlights the
 * hovered button through Select, and on a left press runs the highlighted button's callback.
 */
using UnityEngine;
using UnityEngine.UI;
using SydaVio.UI.UISystem.Base;
using SydaVio.Libs.Input;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace SydaVio.UI.UISystem.HeroWindow
{
    public class UIContextButtonPanel : UIControl
    {
        public delegate void ContextButtonDelegate();
        private ContextButtonDelegate[] m_Callbacks;
        private Transform[] m_Buttons;
        /// <summary>
        /// Index of the highlighted button, or -1 for none; a mouse click runs the callback at this
        /// index.
        /// </summary>
        private int m_MouseSelected = -1;
        public override void Awake()
        {
            base.Awake();
            // Every direct child counts as a button, in hierarchy order; deeper descendants are
            // not included.
            m_Buttons = new Transform[transform.childCount];
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                m_Buttons[i] = transform.GetChild(i);
            }
            Reset();
        }

        public void Reset()
        {
            m_Callbacks = null;
            if (m_Buttons == null)
                return;
            for (int i = 0; i < m_Buttons.Length; i++)
                m_Buttons[i].gameObject.SetActive(false);
        }



        /// <summary>
        /// Shows buttons 0 to buttons.Length-1 and leaves the rest hidden by Reset. buttons.Length
        /// must not exceed the child count, and labels needs at least as many entries. A null
        /// callbacks array becomes empty, so such a panel never highlights or clicks anything.
        /// </summary>
        public void SetupButtons(string[] buttons, string[] labels, ContextButtonDelegate[] callbacks = null)
        {
            if (m_Buttons == null)
                return;
            Reset();
            m_Callbacks = callbacks;
            if (m_Callbacks == null)
                m_Callbacks = new ContextButtonDelegate[0];
            for (int i = 0; i < buttons.Length; i++)
            {
                m_Buttons[i].gameObject.SetActive(true);
                m_Buttons[i].Find("button").GetComponentInChildren<Image>().sprite = InputService.instance.GetActiveButtonImage(buttons[i]);
                Image image = m_Buttons[i].Find("button").GetComponent<Image>();
                if (image != null)
                {
                    // The frame behind the icon is hidden under the "default" device scheme and
                    // shown under any other scheme.
                    if (InputService.instance.GetActiveDeviceScheme() == "default") {
                        image.enabled = false;
                    }
                    else {
                        image.enabled = true;
                    }
                }
                m_Buttons[i].GetComponentInChildren<Text>().text = TranslationsDataBase.GetString(labels[i]);
            }
        }

        int GetSlotIndexUnderCursor()
        {
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;

            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, raycastResults);

            for (int i = 0; i < raycastResults.Count; i++)
            {
                // Only a hit on a button's own root transform matches, not one on its child
                // graphics; the first match in raycast order wins, else -1.
                int idx = System.Array.IndexOf<Transform>(m_Buttons, raycastResults[i].gameObject.transform);
                if (idx > -1)
                {
                    return idx;
                }
            }
            return -1;
        }

        public void Update()
        {
            int newIndex = -1;

            InputService inputService = InputService.instance;

            // Under a gamepad newIndex stays -1, so any earlier mouse highlight is cleared.
            if (!inputService.IsGamepad()) {
                newIndex = GetSlotIndexUnderCursor();
            }

            if (newIndex != m_MouseSelected)
            {
                // A button without a matching non-null callback is never highlighted: with three
                // buttons but two callbacks, hovering button 2 selects -1.
                if (m_Callbacks == null || !(newIndex < m_Callbacks.Length && newIndex >= 0) || m_Callbacks[newIndex] == null)
                {
                    newIndex = -1;
                }

                Select(newIndex);
            }

            if (!inputService.IsGamepad()) {
                if (inputService.GetMouseButtonDown(0, "ignore"))
                {
                    if (m_MouseSelected > -1 && m_Callbacks != null && m_MouseSelected < m_Callbacks.Length && m_Callbacks[m_MouseSelected] != null)
                    {
                        m_Callbacks[m_MouseSelected]();
                    }
                }
            }
        }

        public void Select(int idx)
        {
            for (int i = 0; i < m_Buttons.Length; i++)
            {                
                // The selected button is fully opaque and the others are half transparent; idx -1
                // dims all of them.
                m_Buttons[i].GetComponent<CanvasGroup>().alpha = idx == i ? 1 : 0.5f;
            }
            m_MouseSelected = idx;
        }
    }
}
