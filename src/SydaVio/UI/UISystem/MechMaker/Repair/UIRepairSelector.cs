/*
 * Shows a row of slot buttons, one for each of the player's garbage slots, and reports which one
 * is selected. Awake collects the children named "control" in child order and hides them, then
 * selects slot 0. A mouse click picks a slot by a UI raycast, and the bumpers cycle through the
 * visible slots with MoveSelected. UpdateSlots shows one slot per garbage entry with its "_off"
 * icon and gives the selected slot its "_on" icon. It then publishes EVENT_MECH_SELECTOR_CHANGED
 * with the index, which UIRepairController handles.
 */
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.UI.UISystem.Base;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.MechMaker.Repair
{
    class UIRepairSelector : UIControl
    {
        public const string EVENT_MECH_SELECTOR_CHANGED = "EVENT_REPAIR_MECH_SELECTOR_CHANGED";
        /// <summary>
        /// -1 means nothing is selected yet.
        /// </summary>
        int m_Selected = -1;

        Transform[] m_Controls;

        public override void Awake()
        {
            base.Awake();

            // The position of a slot in this array is the garbage slot index it stands for.
            m_Controls = new Transform[4];
            int id = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.name == "control")
                {
                    m_Controls[id] = transform.GetChild(i);
                    id++;
                }
            }

            // Reset leaves m_Selected at -1, so MoveSelected(0) takes its first branch and selects
            // slot 0.
            Reset();
            MoveSelected(0);
        }

        public void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                PointerEventData pointer = new PointerEventData(EventSystem.current);
                pointer.position = Input.mousePosition;

                List<RaycastResult> raycastResults = new List<RaycastResult>();

                EventSystem.current.RaycastAll(pointer, raycastResults);

                foreach (RaycastResult result in raycastResults)
                {
                    // Only a hit on an object that is itself one of the slot transforms counts,
                    // and the first such hit wins.
                    int selectedSlot = Array.IndexOf(m_Controls, result.gameObject.transform);

                    if (selectedSlot > -1)
                    {
                        UpdateSlots(selectedSlot);
                        break;
                    }
                }
            }

            if (GameController.instance.inputService.LeftBumperWasPressed(MechMakerWindow.inputlayer))
            {
                MoveSelected(-1);
            }
            if (GameController.instance.inputService.RightBumperWasPressed(MechMakerWindow.inputlayer))
            {
                MoveSelected(1);
            }
        }

        /// <summary>
        /// Steps by delta and wraps at both ends, skipping hidden slots. For example, with four
        /// slots where only 0 to 2 are visible, selected 0 and delta -1: i goes to -1, wraps to 3,
        /// which is hidden, then moves to 2, which is selected.
        /// </summary>
        public void MoveSelected(int delta)
        {
            if (m_Selected < 0)
            {
                m_Selected = 0;
                UpdateSlots(m_Selected);
            }
            else
            {
                bool find = true;
                int loop = 0;
                for (int i = m_Selected + delta; find; i += delta)
                {
                    //loop flip
                    if (i < 0)
                    {
                        i = m_Controls.Length - 1;
                    }
                    else if (i >= m_Controls.Length)
                    {
                        i = 0;
                    }

                    if(m_Controls[i].gameObject.activeSelf)
                    {
                        m_Selected = i;
                        find = false;
                    }

                    // Caps the search at about a hundred steps; if no visible slot is found,
                    // m_Selected keeps its old value.
                    if (loop > 100)
                    {
                        find = false;
                    }
                    loop++;
                }
                UpdateSlots(m_Selected);
            }
        }



        /// <summary>
        /// Returns early when there is no player entity. Slots past the number of garbage entries
        /// are hidden.
        /// </summary>
        public void UpdateSlots(int selectedId = -1)
        {
            if (GameController.instance.playerEntity == null)
                return;

            m_Selected = selectedId;

            CharacterEntity[] manager = GameController.instance.playerEntity.GetComponent<Components.Character.PlayerManager>().GetGarbageSlots();

            for (int i = 0; i < m_Controls.Length; i++)
            {
                if( i < manager.Length)
                {
                    m_Controls[i].gameObject.SetActive(true);

                    string type = manager[i].GetMechType();

                    m_Controls[i].GetChild(0).GetComponent<Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/task-mech-selector/" + type + "_off.png");
                }
                else
                {
                    m_Controls[i].gameObject.SetActive(false);
                }
            }

            // A negative index is clamped to 0, so the default argument selects the first slot.
            if (m_Selected < 0)
                m_Selected = 0;

            // When the index is past the garbage list, no type is found and typeSelected stays
            // unset.
            string typeSelected = "";
            if (manager.Length > m_Selected)
            {
                typeSelected = manager[m_Selected].GetMechType();
            }

            m_Controls[m_Selected].GetChild(0).GetComponent<Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/task-mech-selector/" + typeSelected + "_on.png");

            // Published on every call, including the first one from Awake, so listeners rebuild
            // each time.
            GlobalEvents.Execute(EVENT_MECH_SELECTOR_CHANGED, new object[] { m_Selected });
        }

        /// <summary>
        /// Hides every slot and clears the selection.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < m_Controls.Length; i++)
            {
                m_Controls[i].gameObject.SetActive(false);
            }
            m_Selected = -1;
        }

        /// <summary>
        /// Runs UpdateSlots again for the current selection, which shows the slots and publishes
        /// the event.
        /// </summary>
        public void OnActivateTab()
        {
            UpdateSlots(m_Selected);
        }
    }
}
