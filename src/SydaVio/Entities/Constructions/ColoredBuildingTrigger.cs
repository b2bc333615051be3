/*
 * Marks one build-preview collider red while its spot is blocked and green once it clears,
 * checking on each physics step.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Services;

namespace SydaVio.Entities.Constructions
{
    public class ColoredBuildingTrigger : MonoBehaviour
    {
        private string m_Restrictions;

        public int count;

        public bool isLocked;

        public void Awake (){
		}

		public void FixedUpdate ()
		{
			count = 0;
			Collider[] array = Physics.OverlapSphere (transform.position, 0.7f);
			for (int i = 0; i < array.Length; i++) {
				// Counts solid colliders within 0.7 units, ignoring triggers and the Terrain,
				// FrustumCamera and FrustumEntity layers.
				if (!array [i].isTrigger && array [i].gameObject.layer != LayerMask.NameToLayer ("Terrain") && array [i].gameObject.layer != LayerMask.NameToLayer ("FrustumCamera") && array [i].gameObject.layer != LayerMask.NameToLayer ("FrustumEntity")) {
					count++;
				}
			}
			bool flag = count > 0;
			// With restrictions set to base, a spot farther than the PlayerBaseService radius from
			// the base position, measured on x and z, also locks.
			flag = (flag || (m_Restrictions == "base" && Vector2.Distance (new Vector2 (transform.position.x, transform.position.z), GameController.instance.worldFacade.GetBasePosition ()) > GameController.Service<PlayerBaseService> ().radius));
			if (flag) {
				if (!isLocked) {
					isLocked = true;
					SetColor (Color.red);
				}
			} else if (isLocked) {
				isLocked = false;
				SetColor (Color.green);
			}
			count = 0;
		}
		
		public void SetColor (Color c)
		{
			// Colors change only on transitions; Renderer.material gives this renderer its own
			// material copy, tinted with 0.4 alpha.
			GetComponent<Renderer>().material.SetColor("_Color", new Color(c.r, c.g, c.b, 0.4f));
		}
		
		public void SetRestrictions (string restrictions)
		{
			m_Restrictions = restrictions;
		}
    }
}
