// Stand-in for Apex Path's Cell (Apex.WorldGeometry): one grid cell; walkable unless blocked permanently or by a dynamic obstacle.
using Apex.Common;
using UnityEngine;

namespace Apex.WorldGeometry
{
    public sealed class Cell : IPositioned
    {
        internal readonly CellGrid grid;

        internal Cell(CellGrid grid, int x, int z)
        {
            this.grid = grid;
            matrixPosX = x;
            matrixPosZ = z;
        }

        public int matrixPosX { get; }
        public int matrixPosZ { get; }
        public Vector3 position { get { return grid.Center(matrixPosX, matrixPosZ); } }

        public bool isPermanentlyBlocked
        {
            get { return grid.IsBlocked(matrixPosX, matrixPosZ); }
            set { grid.SetBlocked(matrixPosX, matrixPosZ, value); }
        }

        /// <summary>
        /// The mask is ignored in this stub; Apex Path's cell also checks it against the cell's own
        /// special attributes.
        /// </summary>
        public bool isWalkable(AttributeMask mask)
        {
            return !isPermanentlyBlocked && !grid.HasObstacle(matrixPosX, matrixPosZ);
        }

        public override bool Equals(object obj)
        {
            return obj is Cell c && c.grid == grid && c.matrixPosX == matrixPosX && c.matrixPosZ == matrixPosZ;
        }

        public override int GetHashCode()
        {
            return matrixPosZ * grid.sizeX + matrixPosX;
        }
    }
}
