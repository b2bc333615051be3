// Stand-in for Unity's CanvasGroup (UnityEngine).
namespace UnityEngine
{
    public sealed class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        // False when a group on the transform or above it turns off raycasts (or interaction).
        internal static bool Allows(Transform t, bool raycasts)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !(raycasts ? g.blocksRaycasts : g.interactable)) return false;
            }
            return true;
        }
    }
}
