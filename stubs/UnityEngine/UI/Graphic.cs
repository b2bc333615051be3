// Stand-in for Unity's Graphic (UnityEngine.UI): colour, raycast target and the cross-fade tween of its CanvasRenderer.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private Coroutine fade;

        /// <summary>
        /// Setting the colour here only stores the value, unlike Unity, whose setter also marks the
        /// vertices dirty so that the mesh is rebuilt.
        /// </summary>
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }

        /// <summary>
        /// This stub does nothing here, unlike Unity, which marks the layout, vertices and material
        /// for rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Color to = canvasRenderer.GetColor();
            to.a = alpha;
            Fade(to, duration, ignoreTimeScale);
        }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (!useAlpha) targetColor.a = canvasRenderer.GetAlpha();
            Fade(targetColor, duration, ignoreTimeScale);
        }

        private void Fade(Color to, float duration, bool ignoreTimeScale)
        {
            if (fade != null) StopCoroutine(fade);
            fade = null;
            if (duration <= 0f || !isActiveAndEnabled) canvasRenderer.SetColor(to);
            else fade = StartCoroutine(Tween(canvasRenderer.GetColor(), to, duration, ignoreTimeScale));
        }

        private IEnumerator Tween(Color from, Color to, float duration, bool ignoreTimeScale)
        {
            for (float t = 0f; t < duration; )
            {
                t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                canvasRenderer.SetColor(Color.Lerp(from, to, Mathf.Clamp01(t / duration)));
                yield return null;
            }
            fade = null;
        }

        // Screen-space overlay: world units are screen pixels.
        internal bool Contains(Vector2 screenPoint)
        {
            RectTransform rt = rectTransform;
            if (rt == null) return false;
            Rect r = rt.rect;
            Vector3 a = rt.TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            Vector3 b = rt.TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            return screenPoint.x >= Mathf.Min(a.x, b.x) && screenPoint.x <= Mathf.Max(a.x, b.x)
                && screenPoint.y >= Mathf.Min(a.y, b.y) && screenPoint.y <= Mathf.Max(a.y, b.y);
        }
    }
}
