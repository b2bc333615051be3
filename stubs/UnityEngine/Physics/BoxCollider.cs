// Stand-in for Unity's BoxCollider (UnityEngine): a box in the object's local frame.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void Box(out Vector3 c, out Quaternion q, out Vector3 h)
        {
            c = transform.TransformPoint(center); q = transform.rotation; h = Vector3.Scale(size, Scale) * 0.5f;
            h = new Vector3(System.Math.Abs(h.x), System.Math.Abs(h.y), System.Math.Abs(h.z));
        }
    }
}
