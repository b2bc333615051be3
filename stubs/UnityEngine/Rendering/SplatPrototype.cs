// Stand-in for Unity's SplatPrototype (UnityEngine): one terrain texture layer.
namespace UnityEngine
{
    public sealed class SplatPrototype
    {
        public Texture2D texture { get; set; }
        public Texture2D normalMap { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);
        public Vector2 tileOffset { get; set; }
        public float metallic { get; set; }
    }
}
