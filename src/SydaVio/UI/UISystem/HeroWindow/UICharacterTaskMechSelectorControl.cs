/*
 * Runs a four-slot selector that picks which set the hero window's task views read. Awake collects
 * the children named "control" into m_Controls, hides them, and selects slot 0. A mouse click
 * raycast or a bumper press changes the selection, and every change goes through UpdateSlots.
 * UpdateSlots shows only the sets whose "Base" subset is fully completed, swaps the icons between
 * _off and _on, and broadcasts EVENT_MECH_SELECTOR_CHANGED with the index. Other controls read the
 * result through GetSetName.
 */
using System;
using UnityEngine;
using SydaVio.UI.UISystem.Base;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Extensions.Components;
using SydaVio.Extensions;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace SydaVio.UI.UISystem.HeroWindow
{
	class UICharacterTaskMechSelectorControl : UIControl
	{
		public const string EVENT_MECH_SELECTOR_CHANGED = "EVENT_CHARACTER_TASK_MECH_SELECTOR_CHANGED";
		/// <summary>
		/// Maps slot index to set name in the order the "control" children appear. UpdateSlots
		/// reads sets[i] for every slot, so there must be at least as many names as slots.
		/// </summary>
		public string[] sets = new string[]{ "Wood","Stone","Iron","Crystal"};
		Transform[] m_Controls;
		int m_Selected = -1;

		public override void Awake()
		{
			base.Awake();
			// The hierarchy must supply exactly four children named "control". Reset and
			// UpdateSlots use every entry, and a fifth match would not fit in the array.
			this.m_Controls = new Transform[4];
			int candWriteIndex = 0;
			for (int i = 0; i < base.transform.childCount; i++)
			{
				if (base.transform.GetChild(i).name == "control")
				{
					this.m_Controls[candWriteIndex] = base.transform.GetChild(i);
					candWriteIndex++;
				}
			}
			// Reset leaves m_Selected at -1, so MoveSelected(0) takes its first branch, selects
			// slot 0 and runs UpdateSlots, which also shows the completed slots.
			Reset();
			MoveSelected(0);
		}

		public string GetSetName()
		{
			// Awake always leaves m_Selected at 0 or above, so this index is valid once Awake has
			// run.
			return this.sets[this.m_Selected];
		}

		public void Update()
		{
			if (Input.GetMouseButtonDown(0))
			{
				PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
				eventDataCurrentPosition.position = Input.mousePosition;
				List<RaycastResult> results = new List<RaycastResult>();
				EventSystem.current.RaycastAll(eventDataCurrentPosition, results);


				// A hit counts only when the hit object's own transform is one of the slots. The
				// first such hit in raycast order wins.
				for (int i = 0; i < results.Count; i++)
				{
					int index = -1;
					index = Array.IndexOf(this.m_Controls, results[i].gameObject.transform);
					if (index > -1)
					{
						AudioHelper.PostEvent("Play_MenuPressButton");
						UpdateSlots(index);
						break;
					}
				}
			}

			if (GameController.instance.inputService.LeftBumperWasPressed("herowindow"))
			{
				AudioHelper.PostEvent("Play_MenuPressButton");
				this.MoveSelected(-1);
			}
			if (GameController.instance.inputService.RightBumperWasPressed("herowindow"))
			{
				AudioHelper.PostEvent("Play_MenuPressButton");
				this.MoveSelected(1);
			}
		}

		/// <summary>
		/// Steps the selection by delta, wrapping around and skipping hidden slots. For example,
		/// with slot 3 selected, delta 1 and slot 0 hidden, the index wraps 4 to 0, skips slot 0
		/// and lands on slot 1. A delta of -1 from slot 0 wraps to slot 3.
		/// </summary>
		public void MoveSelected(int delta)
		{
			if (this.m_Selected < 0)
			{
				this.m_Selected = 0;
				this.UpdateSlots(this.m_Selected);
			}
			else
			{
				bool flag = true;
				int num = 0;
				int num2 = this.m_Selected + delta;
				while (flag)
				{
					if (num2 < 0)
					{
						num2 = this.m_Controls.Length - 1;
					}
					else if (num2 >= this.m_Controls.Length)
					{
						num2 = 0;
					}
					if (this.m_Controls[num2].gameObject.activeSelf)
					{
						this.m_Selected = num2;
						flag = false;
					}
					// If no slot is active, the loop stops after 102 passes and m_Selected keeps
					// its old value.
					if (num > 100)
					{
						flag = false;
					}
					num++;
					num2 += delta;
				}
				this.UpdateSlots(this.m_Selected);
			}
		}

		/// <summary>
		/// Rebuilds slot visibility from CharacterTaskService on every call, so newly completed
		/// sets appear. First every icon is reset to _off, then only the selected one gets _on. A
		/// negative index is treated as slot 0.
		/// </summary>
		public void UpdateSlots(int selectedId = -1)
		{
			this.m_Selected = selectedId;
			for (int i = 0; i < this.m_Controls.Length; i++)
			{
				bool isOpen = GameController.Service<CharacterTaskService>().IsFullyCompleted(this.sets[i], "Base");
				this.m_Controls[i].gameObject.SetActive(isOpen);
				this.m_Controls[i].GetChild(0).GetComponent<Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/task-mech-selector/" + this.sets[i] + "_off.png");
			}
			if (this.m_Selected < 0)
				this.m_Selected = 0;
			this.m_Controls[this.m_Selected].GetChild(0).GetComponent<Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/task-mech-selector/" + this.sets[this.m_Selected] + "_on.png");
			// Listeners receive the slot index, not the set name.
			GlobalEvents.Execute(EVENT_MECH_SELECTOR_CHANGED, m_Selected);
		}

		/// <summary>
		/// Hides every slot and clears the selection, so the next MoveSelected starts again at slot
		/// 0.
		/// </summary>
		public void Reset()
		{
			for (int i = 0; i < this.m_Controls.Length; i++)
			{
				this.m_Controls[i].gameObject.SetActive(false);
			}
			this.m_Selected = -1;
		}

		public void OnActivateTab()
		{
			// Re-checks which sets are completed when the tab opens and keeps the current
			// selection.
			this.UpdateSlots(this.m_Selected);
		}
	}
}
