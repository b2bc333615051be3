/*
 * Integer cell coordinate built by flooring each component of a Vector3, so negatives round down:
 * -0.5 becomes -1 and 2.9 becomes 2.
 */
using UnityEngine;

namespace SydaVio.Zentevel.WorldStream.Utils
{
    public struct IntVector3
    {
        public int x;
        public int y;
        public int z;

        public override string ToString()
        {
            return string.Format("IntVector3({0}-{1}-{2})", x, y, z);
        }

        public IntVector3(int _x, int _y, int _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public static IntVector3 CreateFromVector3(Vector3 vec)
        {
            int x = Mathf.FloorToInt(vec.x);
            int y = Mathf.FloorToInt(vec.y);
            int z = Mathf.FloorToInt(vec.z);

            return new IntVector3(x, y, z);
        }

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Compares all three components. This is an overload taking IntVector3, not an override of
        /// object.Equals.
        /// </summary>
        public bool Equals(IntVector3 other)
        {
            return x == other.x && y == other.y && z == other.z ;
        }
    }
}
