// Stand-in for Unity's CanvasRenderer (UnityEngine): holds the colour multiplier a UI element is drawn with.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color color = Color.white;

        public void SetColor(Color c) { color = c; }
        public Color GetColor() { return color; }
        public void SetAlpha(float alpha) { color.a = alpha; }
        public float GetAlpha() { return color.a; }
    }
}
