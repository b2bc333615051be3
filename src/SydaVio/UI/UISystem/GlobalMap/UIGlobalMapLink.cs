/*
 * Draws one line between two world map points with a UILineRenderer and recolours it to show
 * whether the link is active, dim or hidden. Create makes the object and Awake adds the renderer;
 * Initialize then stores the two ends and computes the line from each point's anchor.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace SydaVio.UI.UISystem.GlobalMap
{
    public class UIGlobalMapLink : MonoBehaviour
    {


        private UILineRenderer lineRenderer;
        private RectTransform rectTransform;

        private UIMapPoint p1;
        private UIMapPoint p2;

        public void Awake()
        {
            rectTransform = GetComponent<RectTransform>();

            // Added in Awake, which Unity runs during AddComponent in Create, so the renderer
            // exists before Initialize draws the line.
            lineRenderer = gameObject.AddComponent<UILineRenderer>();
            lineRenderer.color = new Color(1, 1, 1, 0.1f);
            // With no ends set yet, this replaces the 0.1 colour with the 0.3-alpha inactive
            // colour.
            ToggleActive(false, false);
        }

        public void Initialize(UIMapPoint p1, UIMapPoint p2)
        {
            this.p1 = p1;
            this.p2 = p2;

            UpdateLine();
        }

        public void UpdateLine()
        {
            rectTransform.position = Vector3.zero;
            // Each end is taken from its point's line anchor facing the other point's position.
            lineRenderer.Points = new[] { 
            
                p1.GetLineAnchor(p2.GetComponent<RectTransform>().position),
                p2.GetLineAnchor(p1.GetComponent<RectTransform>().position)

            };

            lineRenderer.SetAllDirty();
        }

        /// <summary>
        /// A link with an unavailable end is dim (alpha 0.1), or fully transparent when canHide is
        /// set and either end is hidden; otherwise flag picks white or alpha 0.3.
        /// </summary>
        public void ToggleActive(bool flag, bool canHide = false)
        {
            if(p1 != null && p2 != null && !(p1.isAvailable && p2.isAvailable))
            {
                if (canHide && (p1.isHidden || p2.isHidden))
                {
                    lineRenderer.color = new Color(1, 1, 1, 0);
                }
                else
                {
                    lineRenderer.color = new Color(1, 1, 1, 0.1f);
                }


            } else
            {
                lineRenderer.color = flag ? Color.white : new Color(1, 1, 1, 0.3f);
            }
        }

        public void Update()
        {

        }


        public static UIGlobalMapLink Create(RectTransform parentTransform, UIMapPoint p1, UIMapPoint p2)
        {
            GameObject go = new GameObject("link");
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.pivot = Vector2.zero;
            rt.SetParent(parentTransform);
            UIGlobalMapLink line = go.AddComponent<UIGlobalMapLink>();
            rt.localPosition = Vector3.zero;
            line.Initialize(p1, p2);
            return line;
        }
    }
}
