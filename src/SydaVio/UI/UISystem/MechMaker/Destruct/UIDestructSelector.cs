/*
 * Holds up to four selector controls, one for each of the player's active mech slots, and
 * announces the selected index through a global event. A mouse click on a control, or the bumpers
 * on the mech maker input layer, changes the selection. UpdateSlots re-reads the player's active
 * mechs and shows one control per mech, hiding any extra controls. Each shown control gets its
 * type's "_off" icon, and the selected one gets the "_on" icon. UpdateSlots then raises
 * EVENT_MECH_SELECTOR_CHANGED with the index. OnActivateTab runs the same refresh and keeps the
 * current index.
 */
namespace SydaVio.UI.UISystem.MechMaker.Destruct
{
	using SydaVio.Components.Character;
	using SydaVio.Core;
	using SydaVio.Entities.Player;
	using SydaVio.UI.UISystem.Base;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;

	internal class UIDestructSelector : UIControl
	{
		public const string EVENT_MECH_SELECTOR_CHANGED = "EVENT_DESTRUCT_MECH_SELECTOR_CHANGED";

		private Transform[] m_Controls;
		private int m_Selected = -1;
		
		public override void Awake()
		{
			base.Awake();

			// Collects the children named exactly "control", in hierarchy order, into the fixed
			// four-entry array.
			this.m_Controls = new Transform[4];
			int index = 0;
			for(int i = 0; i < base.transform.childCount; i++)
			{
				if(base.transform.GetChild(i).name == "control")
				{
					this.m_Controls[index] = base.transform.GetChild(i);
					index++;
				}
			}

			// Reset sets the index to -1, so the following MoveSelected(0) takes its first branch
			// and selects control 0.
			this.Reset();

			this.MoveSelected(0);
		}

		public void Update()
		{
			if(Input.GetMouseButtonDown(0))
			{
				PointerEventData eventData = new PointerEventData(EventSystem.current);
				eventData.position = Input.mousePosition;

				List<RaycastResult> results = new List<RaycastResult>();

				EventSystem.current.RaycastAll(eventData, results);

				for(int i = 0; i < results.Count; i++)
				{
					// A hit counts only if it is on a control's own transform; the first control
					// hit wins.
					int idx = System.Array.IndexOf(this.m_Controls, results[i].gameObject.transform);
					if(idx > -1)
					{
						UpdateSlots(idx);
						break;
					}
				}
			}

			if(GameController.instance.inputService.LeftBumperWasPressed(MechMakerWindow.inputlayer))
				this.MoveSelected(-1);

			if(GameController.instance.inputService.RightBumperWasPressed(MechMakerWindow.inputlayer))
				this.MoveSelected(1);
		}

		public void MoveSelected(int delta)
		{
			if(this.m_Selected < 0)
			{
				this.m_Selected = 0;
				this.UpdateSlots(this.m_Selected);
			}
			else
			{
				bool flag = true;
				int num = 0;
				// Steps in the delta direction, wrapping past either end, until it reaches an
				// active control. With four controls, index 3 and delta +1 becomes 4, which wraps
				// to 0. The loop stops after about 100 steps, which ends it when no control is
				// active.
				for(int i = this.m_Selected + delta; flag; i += delta)
				{
					if(i < 0)
					{
						i = this.m_Controls.Length - 1;
					}
					else if(i >= this.m_Controls.Length)
					{
						i = 0;
					}
					
					if(this.m_Controls[i].gameObject.activeSelf)
					{
						this.m_Selected = i;
						flag = false;
					}
					
					if(num > 100)
					{
						flag = false;
					}
					
					num++;
				}
				this.UpdateSlots(this.m_Selected);
			}
		}

		public void UpdateSlots(int selectedId = -1)
		{
			if(GameController.instance.playerEntity == null)
				return;

			// The stored index may be -1 here; it becomes 0 after the controls are refreshed.
			this.m_Selected = selectedId;

			CharacterEntity[] entites = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetActiveMechSlots();

			for(int i = 0; i < this.m_Controls.Length; i++)
			{
				if(i < entites.Length)
				{
					this.m_Controls[i].gameObject.SetActive(true);
					
					string MechType = entites[i].GetMechType();
					// Every shown control first gets its type's "_off" icon.
					this.m_Controls[i].GetChild(0).GetComponent<Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/task-mech-selector/" + MechType + "_off.png");
				}
				else
				{
					this.m_Controls[i].gameObject.SetActive(false);
				}
			}

			if(m_Selected < 0)
				m_Selected = 0;

			string Type = "";

			if(entites.Length > m_Selected)
			{
				Type = entites[m_Selected].GetMechType();
			}
			// This runs after the loop, so the selected control's "_on" icon replaces the "_off"
			// icon it was just given.
			this.m_Controls[this.m_Selected].GetChild(0).GetComponent<Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/task-mech-selector/" + Type + "_on.png");

			// Listeners receive the selected index.
			GlobalEvents.Execute(EVENT_MECH_SELECTOR_CHANGED, m_Selected);
		}

		public void Reset()
		{
			for(int i = 0; i < this.m_Controls.Length; i++)
				this.m_Controls[i].gameObject.SetActive(false);

			this.m_Selected = -1;
		}
		
		public void OnActivateTab()
		{
			this.UpdateSlots(m_Selected);
		}
	}
}
