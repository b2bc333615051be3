// Stand-in for Unity's Text (UnityEngine.UI).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }
}
