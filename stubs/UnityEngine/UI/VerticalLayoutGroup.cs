// Stand-in for Unity's VerticalLayoutGroup (UnityEngine.UI): the children one under another, from the top.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        protected override Vector2 Place(int index, ref float offset, float height)
        {
            Vector2 p = new Vector2(0f, -(offset + height / 2f));
            offset += height + spacing;
            return p;
        }
    }
}
