// Stand-in for Apex Path's IGrid (Apex.WorldGeometry): a walkability grid of cells.
using UnityEngine;

namespace Apex.WorldGeometry
{
    public interface IGrid
    {
        int sizeX { get; }
        int sizeZ { get; }
        float cellSize { get; }
        Cell GetCell(Vector3 position, bool adjustToBounds = false);
        bool Contains(Vector3 position);
    }
}
