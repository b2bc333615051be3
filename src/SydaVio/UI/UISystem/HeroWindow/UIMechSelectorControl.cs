/*
 * Shows up to four character slots and tracks which one is selected. Awake collects the children
 * named "control", hides them and rebuilds the slots whenever a character is added or removed. A
 * mouse click on a slot, found by a UI raycast, or a bumper press changes the selection.
 * UpdateSlots shows only slots whose PlayerManager character exists and is alive, marks the
 * selected one with its "on" icon, writes its translated name and description, and broadcasts
 * EVENT_MECH_SELECTOR_CHANGED with the index. An m_Selected of -1 means nothing has been chosen
 * yet.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using SydaVio.UI.UISystem.Base;
using SydaVio.Components.Character;
using SydaVio.Entities.Player;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;

namespace SydaVio.UI.UISystem.HeroWindow
{
    class UIMechSelectorControl : UIControl
    {
        public const string EVENT_MECH_SELECTOR_CHANGED = "EVENT_MECH_SELECTOR_CHANGED";
        private int m_Selected = -1;

        private Transform[] m_Controls;

     	public override void Awake() 
		{
			base.Awake();
			m_Controls = new Transform[4];

		    // i counts matching children while j scans them all, so the controls are filled in
		    // child order.
		    for (int i = 0, j = 0; j < transform.childCount; j++)
		    {
		        if (transform.GetChild(j).name == "control")
		        {
		            m_Controls[i] = transform.GetChild(j);
		            i++;
		        }
		    }

		    Reset();

            GlobalEvents.AttachToEvent("ON_CHARACTER_ADDED", (ev, param) =>
            {
                UpdateSlots();
            });

            GlobalEvents.AttachToEvent("ON_CHARACTER_REMOVED", (ev, param) =>
            {
                UpdateSlots();
            });
        }

        public void Update()
		{
            //  Mouse
            if (Input.GetMouseButtonDown(0))
            {
                PointerEventData pointerData = new PointerEventData(EventSystem.current) {position = Input.mousePosition};

                List<RaycastResult> results = new List<RaycastResult>();
                EventSystem.current.RaycastAll(pointerData, results);

                for (int i = 0; i < results.Count; i++)
                {
                    // Only a hit on a control's own transform counts, and the first such hit in
                    // raycast order is chosen.
                    int index = System.Array.IndexOf(m_Controls, results[i].gameObject.transform);
                    if (index > -1)
                    {
                        AudioHelper.PostEvent("Play_MenuPressButton");
                        UpdateSlots(index);

                        break;
                    }
                }
            }

            // Gamepad
            if (GameController.instance.inputService.LeftBumperWasPressed("herowindow"))
            {
                AudioHelper.PostEvent("Play_MenuPressButton");
                MoveSelected(-1);
            }

            if (GameController.instance.inputService.RightBumperWasPressed("herowindow"))
            {
                AudioHelper.PostEvent("Play_MenuPressButton");
                MoveSelected(1);
            }
        }

        public void MoveSelected(int delta)
        {
            // With nothing selected, the first bumper press only sets slot 0, without redrawing
            // the slots.
            if(m_Selected < 0)
            {
                m_Selected = 0;
                return;
            }

            bool loop = true;
            int count = 0;

            // Steps in the direction of delta and wraps around, skipping inactive controls. With
            // four controls, selected 3 and delta +1, the index wraps to 0. If no control is
            // active, the loop stops after about a hundred tries and m_Selected stays as it was.
            int index = m_Selected + delta;

            while (loop)
            {
                if (index < 0) 
                {
                    index = m_Controls.Length - 1;
                }
                else if (index >= m_Controls.Length) 
                {
                    index = 0;
                }

                if (m_Controls[index].gameObject.activeSelf)
                {
                    m_Selected = index;
                    loop = false;
                }

                if (count > 100) 
                {
                    loop = false;
                }

                count++;
                index += delta;
            }

            UpdateSlots(m_Selected);
        }

        public CharacterEntity GetCurrentCharacter()
        {
            // Returns the character in the selected slot; m_Selected is -1 until a selection is
            // made.
            return GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(m_Selected);
        }

        public void SelectCurrent()
        {
            PlayerManager playerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();
            UpdateSlots(playerManager.GetCurrentSlotId());
        }

        public void UpdateSlots(int selectedId = -1)
        {
            m_Selected = selectedId;

            PlayerManager playerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();

            for (int i = 0; i < m_Controls.Length; i++)
            {
                var slot = playerManager.GetSlot(i);
                // Empty or dead slots are hidden; living ones get their "off" icon.
                if (slot == null || slot.isDeath)
                {
                    m_Controls[i].gameObject.SetActive(false);
                }
                else
                {
                    m_Controls[i].gameObject.SetActive(true);
                    m_Controls[i].GetChild(0).GetComponent<Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(slot.config.GetString("inventory_selector_icon_off", ""));
                }
            }

            // A negative index falls back to 0. An inactive choice moves to the first active
            // control, or to 0 when none is active because FindIndex returns -1.
            if (m_Selected < 0)
                m_Selected = 0;

            if(!m_Controls[m_Selected].gameObject.activeSelf)
                m_Selected = System.Math.Max(0, System.Array.FindIndex(m_Controls, c => c.gameObject.activeSelf));

            CharacterEntity slot1 = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(m_Selected);
            // The selected control's "off" icon from the loop is replaced by its "on" icon.
            m_Controls[m_Selected].GetChild(0).GetComponent<Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(slot1.config.GetString("inventory_selector_icon_on", ""));

            if (mainWindow != null)
            {
                GetControl<UITextControl>("inventory-contents/left/info-header/header-text").SetText(SydaVio.TranslationsDataBase.GetString(slot1.GetName(), true));
                GetControl<UITextControl>("inventory-contents/left/info-panel/desc-text").SetText(SydaVio.TranslationsDataBase.GetString(slot1.GetDescription(), true));
            }

            GlobalEvents.Execute(EVENT_MECH_SELECTOR_CHANGED, m_Selected);
        }

        public void RedrawInfo()
        {
            if (mainWindow != null)
            {
                CharacterEntity slot1 = GetCurrentCharacter();
                GetControl<UITextControl>("inventory-contents/left/info-header/header-text").SetText(SydaVio.TranslationsDataBase.GetString(slot1.GetName(), true));
                GetControl<UITextControl>("inventory-contents/left/info-panel/desc-text").SetText(SydaVio.TranslationsDataBase.GetString(slot1.GetDescription(), true));
            }
        }

        /// <summary>
        /// Hides every control and clears the selection.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < m_Controls.Length; i++)
            {
                m_Controls[i].gameObject.SetActive(false);
            }
            m_Selected = -1;
        }
    }
}
