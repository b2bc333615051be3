// Stand-in for Apex Path's grid (Apex.WorldGeometry): sizeX x sizeZ cells of cellSize centred on origin (XZ plane).
// Cell state lives here (a cell object is a view on it), so a 2000 x 2000 world needs no four million objects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Apex.WorldGeometry
{
    internal sealed class CellGrid : IGrid
    {
        private readonly Vector3 start;
        private readonly float height;
        private readonly bool[] blocked;
        private readonly Dictionary<int, int> obstacles = new Dictionary<int, int>();

        internal CellGrid(Vector3 origin, int sizeX, int sizeZ, float cellSize, float obstacleSensitivityRange)
        {
            this.obstacleSensitivityRange = obstacleSensitivityRange;
            this.sizeX = sizeX;
            this.sizeZ = sizeZ;
            this.cellSize = cellSize;
            height = origin.y;
            start = new Vector3(origin.x - sizeX * cellSize / 2f, origin.y, origin.z - sizeZ * cellSize / 2f);
            blocked = new bool[sizeX * sizeZ];
        }

        internal readonly float obstacleSensitivityRange;

        public int sizeX { get; }
        public int sizeZ { get; }
        public float cellSize { get; }

        public bool Contains(Vector3 position)
        {
            float x = (position.x - start.x) / cellSize, z = (position.z - start.z) / cellSize;
            return x >= 0f && z >= 0f && x < sizeX && z < sizeZ;
        }

        public Cell GetCell(Vector3 position, bool adjustToBounds = false)
        {
            int x = (int)Math.Floor((position.x - start.x) / cellSize), z = (int)Math.Floor((position.z - start.z) / cellSize);
            if (adjustToBounds)
            {
                x = Math.Clamp(x, 0, sizeX - 1);
                z = Math.Clamp(z, 0, sizeZ - 1);
            }
            return x < 0 || z < 0 || x >= sizeX || z >= sizeZ ? null : new Cell(this, x, z);
        }

        internal Cell CellAt(int x, int z)
        {
            return new Cell(this, x, z);
        }

        internal Vector3 Center(int x, int z)
        {
            return new Vector3(start.x + (x + 0.5f) * cellSize, height, start.z + (z + 0.5f) * cellSize);
        }

        internal bool IsBlocked(int x, int z)
        {
            return blocked[z * sizeX + x];
        }

        internal void SetBlocked(int x, int z, bool value)
        {
            blocked[z * sizeX + x] = value;
        }

        internal bool HasObstacle(int x, int z)
        {
            return obstacles.ContainsKey(z * sizeX + x);
        }

        internal void AddObstacle(int x, int z, int delta)
        {
            int key = z * sizeX + x;
            obstacles.TryGetValue(key, out int n);
            if (n + delta > 0) obstacles[key] = n + delta;
            else obstacles.Remove(key);
        }
    }
}
