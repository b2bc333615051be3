// Stand-in for Unity's ContactPoint (UnityEngine).
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }
}
