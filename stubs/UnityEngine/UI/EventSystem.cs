// Stand-in for Unity's EventSystem (UnityEngine.EventSystems): raycasts the screen-space UI graphics at a point.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;

        public static EventSystem current
        {
            // When none is current, one is made on a new object, whereas Unity's
            // EventSystem.current gives null then.
            get { return s_Current != null ? s_Current : (s_Current = new GameObject("EventSystem").AddComponent<EventSystem>()); }
            set { s_Current = value; }
        }

        protected virtual void OnEnable() { s_Current = this; }

        public bool IsPointerOverGameObject()
        {
            List<RaycastResult> hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, hits);
            return hits.Count > 0;
        }

        // Graphics that take raycasts and contain the point, the deepest in the hierarchy first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            IEnumerable<Graphic> hits = FindObjectsOfType<Graphic>().Where(g => g.raycastTarget && g.isActiveAndEnabled
                && g.Contains(eventData.position) && CanvasGroup.Allows(g.transform, true));
            foreach (Graphic g in hits.OrderByDescending(g => Depth(g.transform)))
            {
                raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }

        private static int Depth(Transform t)
        {
            int depth = 0;
            for (t = t.parent; t != null; t = t.parent) depth++;
            return depth;
        }
    }
}
