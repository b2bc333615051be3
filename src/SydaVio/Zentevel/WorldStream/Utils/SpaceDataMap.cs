/*
 * Serializable grid of SpaceData cells with the same flat layout as GenericMap3D, x fastest and z
 * slowest. StreamController stores it under "stream_grid" when saving. It walks the cells to
 * rebuild the GUID index on load and to answer type searches on the y 0 layer.
 */
using System;
using UnityEngine;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Zentevel.WorldStream.Utils
{
    [Serializable]
    public class SpaceDataMap
    {
        
        public SpaceData[] mMap;
        private int mWidth;
        private int mHeight;
        private int mDepth;

        public int width
        {
            get { return mWidth; }
        }

        public int height
        {
            get { return mHeight; }
        }

        public int depth
        {
            get { return mDepth; }
        }

        public SpaceDataMap(int width, int height, int depth)
        {
            mWidth = width;
            mHeight = height;
            mDepth = depth;
            mMap = new SpaceData[width * height * depth];
        }

        public SpaceData GetCell(int x, int y, int z)
        {
            if (x < 0 || y < 0 || z < 0 || x >= mWidth || y >= mHeight || z >= mDepth)
                return null;

            // Out-of-range reads return null, the same value an empty cell holds, so callers treat
            // both alike.
            return mMap[x + mWidth * (y + mHeight * z)];
        }

        public int GetCellId(int x, int y, int z)
        {
            return x + mWidth * (y + mHeight * z);
        }

        public void SetCell(int x, int y, int z, SpaceData val)
        {
            // Out-of-range writes are logged as errors and dropped instead of throwing.
            if (x < 0 || y < 0 || z < 0 || x >= mWidth || y >= mHeight || z >= mDepth)
            {
                Debug.LogError("Fault setting value into: " + string.Format("{0}, {1}, {2}", x, y, z) );
                return;
            }
                

            mMap[x + mWidth * (y + mHeight * z)] = val;
        }
    }
}
