// Stand-in for Unity's Outline mesh effect (UnityEngine.UI).
namespace UnityEngine.UI
{
    public class Outline : Shadow
    {
    }
}
