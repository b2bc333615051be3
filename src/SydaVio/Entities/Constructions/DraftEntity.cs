/*
 * Build preview that adds a ColoredBuildingTrigger to each child of build_colliders and reports
 * itself locked when any of them is.
 */
using SydaVio.Entities;
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Entities.Constructions
{
	public class DraftEntity : BaseEntity
	{
		private List<ColoredBuildingTrigger> m_Triggers = new List<ColoredBuildingTrigger>();

		public override void Awake ()
		{
			base.Awake ();
			Transform transform = cachedTransform.FindChild ("build_colliders");
			for (int i = 0; i < transform.childCount; i++) {
				m_Triggers.Add (transform.GetChild (i).gameObject.AddComponent<ColoredBuildingTrigger> ());
			}
		}
		
		public override void SetSoftState (bool state)
		{
			base.SetSoftState (state);
			// Turning the soft state off also deactivates every trigger object, which stops their
			// FixedUpdate checks.
			for (int i = 0; i < m_Triggers.Count; i++) {
				m_Triggers [i].gameObject.SetActive (state);
			}
		}
		
		public bool IsLocked ()
		{
			// With no triggers this returns false.
			for (int i = 0; i < m_Triggers.Count; i++) {
				if (m_Triggers [i].isLocked) {
					return true;
				}
			}
			return false;
		}
		
		public void SetRestrictions (string restrictions)
		{
			for (int i = 0; i < m_Triggers.Count; i++) {
				m_Triggers [i].SetRestrictions (restrictions);
			}
		}
	}
}
