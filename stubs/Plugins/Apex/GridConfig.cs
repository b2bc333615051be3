// Stand-in for Apex Path's GridConfig and HeightLookupType (Apex.WorldGeometry): the settings a grid is created with.
using UnityEngine;

namespace Apex.WorldGeometry
{
    public enum HeightLookupType
    {
        Dictionary,
        QuadTree
    }

    public class GridConfig
    {
        public Vector3 origin;
        public int sizeX;
        public int sizeZ;
        public float cellSize = 2f;
        public bool generateHeightmap;
        public HeightLookupType heightLookupType;
        public int heightLookupMaxDepth;
        public float lowerBoundary;
        public float upperBoundary;
        public float obstacleSensitivityRange;
        public int subSectionsX;
        public int subSectionsZ;
        public int subSectionsCellOverlap;
    }
}
