// Stand-in for Unity's Graphics (UnityEngine): nothing is drawn, so drawing calls keep nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }
}
