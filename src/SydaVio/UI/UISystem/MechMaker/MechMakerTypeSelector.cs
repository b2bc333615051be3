/*
 * Lets the player pick one of four material sets by clicking its control or pressing a bumper. A
 * set's control is shown only when CharacterTaskService reports the set's "Base" task as fully
 * completed. Each pick refreshes the selector sprites and the set icon, updates the detail panel,
 * resets the doll slots to Base and rebuilds the preview mech. m_Selected is -1 until the first
 * pick, and GetSetName indexes sets with it directly.
 */
using System;
using System.Collections.Generic;
using SydaVio.Extensions.Components;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using SydaVio.Core;
using UnityEngine;
using InControl;
using SydaVio.Extensions.Components.Inventory;
using UnityEngine.EventSystems;
using Qp = UnityEngine;

namespace SydaVio.UI.UISystem.MechMaker{

	class MechMakerTypeSelector : UIControl
	{
		/// <summary>
		/// The index order matches the order of the "control" children. The names must match
		/// type_toMechName keys and the icon file names.
		/// </summary>
		public String[] sets = {"Wood", "Iron", "Stone", "Crystal"};
		public MechMakerWindow window;
		Transform[] m_Controls;
		public int m_Selected=-1;

		public override void Awake () {
			base.Awake ();
			// Children named "control" are collected in order, and a fifth one would overflow the
			// four-entry array.
			m_Controls = new Transform[4];
			var p = 0;
			for (var index = 0; index < transform.childCount; index++) {
				var child = transform.GetChild (index);
				if (child.name == "control") {
					m_Controls [p] = transform.GetChild (index);
					p++;
				}
			}
			Reset ();
		}

		public string GetSetName () {
			return sets [m_Selected];
		}

		public void Update() {
			if (Input.GetMouseButtonDown (0)) {
				PointerEventData p = new PointerEventData (EventSystem.current);
				p.position = Input.mousePosition;
				var result = new System.Collections.Generic.List<RaycastResult> ();
				EventSystem.current.RaycastAll (p, result); 
				for (int i = 0; i < result.Count; i++) {
					// IndexOf matches only the control transform itself, so a hit on one of its
					// children does not select the set.
					var id = Array.IndexOf (m_Controls, result [i].gameObject.transform);
					if (id > -1) {
						UpdateSlots (true, id);
						break;
					}
				}
			}
			if (GameController.instance.inputService.LeftBumperWasPressed (MechMakerWindow.inputlayer)) {
				MoveSelected (-1);
			}
			if (GameController.instance.inputService.RightBumperWasPressed (MechMakerWindow.inputlayer)) {
				MoveSelected (+1);
			}
		}

		/// <summary>
		/// Steps through the sets with wrap-around and skips hidden controls. For example, moving
		/// +1 from 3 tries 4, which wraps to 0. After 100 tries without finding a visible control
		/// the loop stops and m_Selected stays unchanged.
		/// </summary>
		public void MoveSelected (int delta) {
			if (m_Selected < 0) {
				m_Selected = 0;
				UpdateSlots (true, m_Selected);
				return;
			}
			bool b = true;
			int s = 0;
			int try_selected = m_Selected + delta;
			while (b) {
				if (try_selected < 0)
					try_selected = m_Controls.Length - 1;
				else if (try_selected >= m_Controls.Length)
					try_selected =  0;
				
				if (m_Controls [try_selected].gameObject.activeSelf) {
					m_Selected = try_selected;
					b = false;
				}
				if (s > 100)
					b=false;
				try_selected += delta;
				s++;
			}
			UpdateSlots (true, m_Selected);
		}

		/// <summary>
		/// The set icon under the doll is shown only when its index equals selectedId, so -1 hides
		/// all of them, while the highlight falls back to entry 0.
		/// </summary>
		public void UpdateSlots(bool createMech, int selectedId=-1) {
			m_Selected = selectedId;
			for (int i = 0; i < m_Controls.Length; i++) {
				bool b =GameController.Service<CharacterTaskService>().IsFullyCompleted(sets[i], "Base");
				m_Controls[i].gameObject.SetActive (b);
				Transform child = m_Controls[i].GetChild (0);
				child.GetComponent<UnityEngine.UI.Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite ("data/textures/icons/task-mech-selector/"+sets [i]+"_off.png");

				Transform child2 = window.mechMakerDollControl.transform.Find ("mech-info/mech/MechIcon/"+sets[i]);
				child2.gameObject.SetActive (selectedId == i);

			}
			if (m_Selected < 0)
				m_Selected = 0;
			Transform child1 = m_Controls[m_Selected].GetChild (0);
			child1.GetComponent<UnityEngine.UI.Image>().sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite ("data/textures/icons/task-mech-selector/"+sets [m_Selected]+"_on.png");
			window.mechMakerDetailPanel.Select (sets [m_Selected], window.mechMakerDetailPanel.SelectedSubType, window.mechMakerDetailPanel.SelectedDetail);

			// Slots are reset to Base before the preview is rebuilt for the selected set.
			window.mechMakerDollControl.SetBase ();
			if (createMech) {
				window.mechMakerDollControl.CreateMech (sets [m_Selected]);
			}
			if (window.mechMakerDollControl != null && window.mechMakerDollControl.DollMech!=null)
				{ // prevent occasional null-reference error, when selecting a new mech while assembley is opened for the first time	
					FXManager.current.PlayFX("FX_MechMakerSelect", window.mechMakerDollControl.DollMech.transform.position, Quaternion.identity);
				}
		}

		public void Reset () {
			m_Selected = -1;
		}
	}
}
