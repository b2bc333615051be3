// Stand-in for Unity's Matrix4x4 (UnityEngine): column vectors, as Unity's.
namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 right = q * new Vector3(s.x, 0f, 0f), up = q * new Vector3(0f, s.y, 0f), forward = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = right.x, m01 = up.x, m02 = forward.x, m03 = pos.x,
                m10 = right.y, m11 = up.y, m12 = forward.y, m13 = pos.y,
                m20 = right.z, m21 = up.z, m22 = forward.z, m23 = pos.z,
                m33 = 1f
            };
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);
    }
}
