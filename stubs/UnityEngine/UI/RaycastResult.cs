// Stand-in for Unity's RaycastResult (UnityEngine.EventSystems).
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
