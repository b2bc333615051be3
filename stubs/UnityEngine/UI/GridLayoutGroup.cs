// Stand-in for Unity's GridLayoutGroup (UnityEngine.UI): the children in rows of constraintCount cells, from the top left.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public int constraintCount { get; set; } = 1;

        protected override Vector2 Place(int index, ref float offset, float height)
        {
            return new Vector2(index % constraintCount * (cellSize.x + spacing.x),
                -(offset + index / constraintCount * (cellSize.y + spacing.y) + cellSize.y / 2f));
        }
    }
}
