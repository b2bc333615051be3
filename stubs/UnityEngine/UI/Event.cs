// Stand-in for Unity's Event (UnityEngine): the GUI pass's event. The stand-in runs one OnGUI pass a frame, so
// that pass carries a mouse button that went down this frame as MouseDown, and is a Repaint otherwise.
namespace UnityEngine
{
    public enum EventType { MouseDown, Repaint }

    public class Event
    {
        public EventType type { get; private set; }
        public int button { get; private set; }

        public static Event current
        {
            get
            {
                // Only the lowest new button shows here; Unity sends one event each.
                for (int i = 0; i < 3; i++)
                {
                    if (Input.GetMouseButtonDown(i)) return new Event { type = EventType.MouseDown, button = i };
                }
                return new Event { type = EventType.Repaint };
            }
        }
    }
}
