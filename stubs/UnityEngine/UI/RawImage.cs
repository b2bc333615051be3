// Stand-in for Unity's RawImage (UnityEngine.UI).
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
