// Stand-in for Unity's RectTransform (UnityEngine).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 r = ReferencePoint();
                return new Vector2(m_pos.x - r.x, m_pos.y - r.y);
            }
            set
            {
                Vector2 r = ReferencePoint();
                localPosition = new Vector3(value.x + r.x, value.y + r.y, m_pos.z);
            }
        }

        public Rect rect
        {
            get
            {
                Rect p = ParentRect();
                float w = sizeDelta.x + p.width * (anchorMax.x - anchorMin.x);
                float h = sizeDelta.y + p.height * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        private Rect ParentRect()
        {
            return parentTransform is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        private Vector2 ReferencePoint()
        {
            Rect p = ParentRect();
            float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
            float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
            return new Vector2(p.x + p.width * ax, p.y + p.height * ay);
        }
    }
}
