// Stand-in for Unity's immediate-mode GUI (UnityEngine): nothing is drawn.
namespace UnityEngine
{
    public class GUI
    {
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool changed { get; set; }
    }
}
