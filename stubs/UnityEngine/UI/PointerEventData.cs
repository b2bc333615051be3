// Stand-in for Unity's PointerEventData (UnityEngine.EventSystems).
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        /// <summary>
        /// The event system is dropped here; Unity's event data keeps it.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
    }
}
