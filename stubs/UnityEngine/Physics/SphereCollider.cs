// Stand-in for Unity's SphereCollider (UnityEngine).
using System;

namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        Vector3 C { get { return transform.TransformPoint(center); } }
        /// <summary>
        /// Takes the largest scale component with its sign; Unity uses the largest absolute value.
        /// </summary>
        float R { get { Vector3 s = Scale; return radius * Math.Max(s.x, Math.Max(s.y, s.z)); } }

        internal override bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 n) { return CapsuleSweep(o, d, C, C, R + r, out t, out n); }
        public override Vector3 ClosestPoint(Vector3 p) { return CapsuleClosest(p, C, C, R); }
        public override Bounds bounds { get { return CapsuleBounds(C, C, R); } }
    }
}
