// Stand-in for Unity UI Extensions' UILineRenderer (UnityEngine.UI.Extensions): a UI graphic holding its line points and thickness.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        public Vector2[] Points = new Vector2[0];
        public float LineThickness = 2f;
    }
}
