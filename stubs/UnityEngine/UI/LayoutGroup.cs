// Stand-in for Unity's LayoutGroup (UnityEngine.UI): places its active children, as Unity does before the canvas draws
// (here after each frame's updates).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        protected virtual void LateUpdate()
        {
            float offset = padding.top;
            int index = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                if (!child.gameObject.activeSelf) continue;
                RectTransform rt = child as RectTransform;
                Vector2 p = Place(index++, ref offset, rt != null ? rt.rect.height : 0f);
                if (rt != null) rt.anchoredPosition = p; else child.localPosition = p;
            }
        }

        // The anchored position of the index-th active child; offset: the height used above it.
        protected abstract Vector2 Place(int index, ref float offset, float height);
    }
}
