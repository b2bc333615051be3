// Stand-in for Unity's MaskableGraphic (UnityEngine.UI).
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
