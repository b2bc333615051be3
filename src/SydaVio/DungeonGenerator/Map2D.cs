namespace SydaVio.DungeonGenerator
{
    // A grid of integers, one per cell (PathLockerService keeps how many lockers hold each path cell);
    // cells outside the grid read 0 and ignore writes.
    public class Map2D
    {
        private readonly int[,] cells;

        public Map2D(int sizeX, int sizeZ)
        {
            cells = new int[sizeX, sizeZ];
        }

        public int GetCell(int x, int z)
        {
            return Inside(x, z) ? cells[x, z] : 0;
        }

        public void SetCell(int x, int z, int value)
        {
            if (Inside(x, z))
            {
                cells[x, z] = value;
            }
        }

        private bool Inside(int x, int z)
        {
            return x >= 0 && z >= 0 && x < cells.GetLength(0) && z < cells.GetLength(1);
        }
    }
}
