// Stand-in for Unity's GUILayoutOption (UnityEngine).
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal readonly float width;

        internal GUILayoutOption(float width) { this.width = width; }
    }
}
