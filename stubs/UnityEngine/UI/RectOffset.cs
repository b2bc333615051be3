// Stand-in for Unity's RectOffset (UnityEngine).
namespace UnityEngine
{
    public class RectOffset
    {
        public int top { get; set; }
    }
}
