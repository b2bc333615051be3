// Stand-in for Unity's Toggle (UnityEngine.UI).
namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
    }
}
