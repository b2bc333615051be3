// Stand-in for Unity's VerticalLayoutGroup (UnityEngine.UI).
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : LayoutGroup
    {
    }
}
