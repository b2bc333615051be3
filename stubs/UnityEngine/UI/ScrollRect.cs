// Stand-in for Unity's ScrollRect (UnityEngine.UI): the normalized position is worked out from where the content
// lies within the view (the ScrollRect's own rect), and setting it moves the content.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>
        /// This stub only stores the movement type and never clamps or springs back the content, so
        /// a position outside 0 to 1 leaves the content past the view edge, unlike Unity, which
        /// constrains it.
        /// </summary>
        public MovementType movementType { get; set; } = MovementType.Elastic;

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                horizontalNormalizedPosition = value.x;
                verticalNormalizedPosition = value.y;
            }
        }

        public float horizontalNormalizedPosition { get { return Get(0); } set { Set(0, value); } }
        public float verticalNormalizedPosition { get { return Get(1); } set { Set(1, value); } }

        // Min and size of the view and of the content along an axis, in the view's local space.
        private bool Bounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            RectTransform view = transform as RectTransform;
            viewMin = viewSize = contentMin = contentSize = 0f;
            if (view == null || content == null) return false;
            Rect c = content.rect;
            Vector3 a = view.InverseTransformPoint(content.TransformPoint(new Vector3(c.xMin, c.yMin, 0f)));
            Vector3 b = view.InverseTransformPoint(content.TransformPoint(new Vector3(c.xMax, c.yMax, 0f)));
            Rect v = view.rect;
            viewMin = axis == 0 ? v.xMin : v.yMin;
            viewSize = axis == 0 ? v.width : v.height;
            contentMin = axis == 0 ? Mathf.Min(a.x, b.x) : Mathf.Min(a.y, b.y);
            contentSize = axis == 0 ? Mathf.Abs(b.x - a.x) : Mathf.Abs(b.y - a.y);
            return true;
        }

        private float Get(int axis)
        {
            float viewMin, viewSize, contentMin, contentSize;
            if (!Bounds(axis, out viewMin, out viewSize, out contentMin, out contentSize)) return 0f;
            if (contentSize <= viewSize) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        private void Set(int axis, float value)
        {
            float viewMin, viewSize, contentMin, contentSize;
            if (!Bounds(axis, out viewMin, out viewSize, out contentMin, out contentSize)) return;
            float shift = viewMin - value * (contentSize - viewSize) - contentMin;
            RectTransform view = (RectTransform)transform;
            Vector3 delta = view.TransformPoint(axis == 0 ? new Vector3(shift, 0f, 0f) : new Vector3(0f, shift, 0f)) - view.TransformPoint(Vector3.zero);
            content.position = content.position + delta;
        }
    }
}
