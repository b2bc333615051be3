/*
 * Integer grid with the same flat layout as GenericMap3D, x fastest and z slowest; a read outside
 * the grid returns -1.
 */
namespace SydaVio.Zentevel.WorldStream.Utils
{
    public class IntMap3D
    {
        private int[] mMap;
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

        public IntMap3D(int width, int height, int depth)
        {
            mWidth = width;
            mHeight = height;
            mDepth = depth;
            mMap = new int[width * height * depth];
        }

        public int GetCell(int x, int y, int z)
        {
            if (x < 0 || y < 0 || z < 0 || x >= mWidth || y >= mHeight || z >= mDepth)
                return -1;

            return mMap[x + mWidth * (y + mHeight * z)];
        }

        public int GetCellId(int x, int y, int z)
        {
            return x + mWidth * (y + mHeight * z);
        }

        /// <summary>
        /// There is no range check, so coordinates must lie inside the grid; the array throws only
        /// when the computed index falls outside it.
        /// </summary>
        public void SetCell(int x, int y, int z, int val)
        {
            mMap[x + mWidth * (y + mHeight * z)] = val;
        }
    }
}
