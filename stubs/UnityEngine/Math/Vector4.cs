// Stand-in for Unity's Vector4 (UnityEngine).
namespace UnityEngine
{
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;
    }
}
