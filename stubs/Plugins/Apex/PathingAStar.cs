// Stand-in for Apex Path's PathingAStar (Apex.PathFinding): whether a unit fits on a cell (every cell within its radius walkable).
using Apex.Common;
using Apex.Units;
using Apex.WorldGeometry;

namespace Apex.PathFinding
{
    public static class PathingAStar
    {
        public static bool CheckWalkable(Cell cell, UnitComponent unit)
        {
            if (cell == null || !cell.isWalkable(AttributeMask.All)) return false;
            float r = unit != null ? unit.radius : 0f;
            int n = (int)(r / cell.grid.cellSize);
            for (int dx = -n; dx <= n; dx++)
            {
                for (int dz = -n; dz <= n; dz++)
                {
                    int x = cell.matrixPosX + dx, z = cell.matrixPosZ + dz;
                    if (x < 0 || z < 0 || x >= cell.grid.sizeX || z >= cell.grid.sizeZ) return false;
                    if (System.Math.Sqrt(dx * dx + dz * dz) * cell.grid.cellSize > r) continue;
                    if (!cell.grid.CellAt(x, z).isWalkable(AttributeMask.All)) return false;
                }
            }
            return true;
        }
    }
}
