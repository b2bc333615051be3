// Stand-in for Unity's CapsuleCollider (UnityEngine).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            Vector3 a, b; float w;
            CapsuleWorld(center, radius, height, direction, out a, out b, out w);
            return CapsuleSweep(o, d, a, b, w + r, out t, out n);
        }

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 a, b; float w;
            CapsuleWorld(center, radius, height, direction, out a, out b, out w);
            return CapsuleClosest(p, a, b, w);
        }

        public override Bounds bounds
        {
            get { Vector3 a, b; float w; CapsuleWorld(center, radius, height, direction, out a, out b, out w); return CapsuleBounds(a, b, w); }
        }
    }
}
