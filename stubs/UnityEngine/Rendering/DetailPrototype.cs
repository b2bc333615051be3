// Stand-in for Unity's DetailPrototype and DetailRenderMode (UnityEngine): one terrain grass/detail layer.
namespace UnityEngine
{
    public enum DetailRenderMode { GrassBillboard = 0, VertexLit = 1, Grass = 2 }

    public sealed class DetailPrototype
    {
        public DetailRenderMode renderMode { get; set; } = DetailRenderMode.Grass;
        public Texture2D prototypeTexture { get; set; }
        public Color healthyColor { get; set; } = new Color(0.263f, 0.976f, 0.165f, 1f);
        public Color dryColor { get; set; } = new Color(0.804f, 0.737f, 0.102f, 1f);
        public float minWidth { get; set; } = 1f;
        public float maxWidth { get; set; } = 2f;
        public float minHeight { get; set; } = 1f;
        public float maxHeight { get; set; } = 2f;
    }
}
