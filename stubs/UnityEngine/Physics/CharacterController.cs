// Stand-in for Unity's CharacterController (UnityEngine): an upright capsule that Move walks, stopped by walls, stood on the ground below.
using System;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public bool detectCollisions { get; set; } = true;
        public bool isGrounded { get; private set; }

        void Capsule(out Vector3 top, out Vector3 bottom, out float r) { CapsuleWorld(center, radius, height, 1, out top, out bottom, out r); }

        internal override bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            Vector3 a, b; float w;
            Capsule(out a, out b, out w);
            return CapsuleSweep(o, d, a, b, w + r, out t, out n);
        }

        public override Vector3 ClosestPoint(Vector3 p) { Vector3 a, b; float w; Capsule(out a, out b, out w); return CapsuleClosest(p, a, b, w); }
        public override Bounds bounds { get { Vector3 a, b; float w; Capsule(out a, out b, out w); return CapsuleBounds(a, b, w); } }

        bool Probe(Vector3[] from, Vector3 dir, float r, float max, out RaycastHit hit)
        {
            var l = Physics.Cast(from, dir, r, max, Physics.AllLayers, false, this);
            hit = l.Count > 0 ? l[0] : default(RaycastHit);
            return l.Count > 0;
        }

        void Report(Collider c)
        {
            gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { hit = c }, SendMessageOptions.DontRequireReceiver);
        }

        // A disabled controller does not move, as in Unity.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            Vector3 start = transform.position, pos = start, a, b;
            float r;
            CollisionFlags f = CollisionFlags.None;
            RaycastHit h;
            Capsule(out a, out b, out r);
            Vector3 side = new Vector3(motion.x, 0, motion.z);
            float len = side.magnitude;
            // Slides along what it meets, probing again from where it stopped, so that it does not slide into the next wall.
            Vector3 lift = Vector3.up * Math.Min(stepOffset, a.y - b.y);
            // Sideways motion is resolved by at most four straight probes that slide along walls
            // steeper than slopeLimit; any motion left after the fourth is dropped, and a gentler
            // surface does not stop the motion here but only raises the feet in the ground probe
            // below.
            for (int i = 0; i < 4 && len > 1e-6f; i++)
            {
                Vector3 at = pos - start;
                if (Probe(Physics.CapsuleSpheres(a + at, b + lift + at, r), side, r, len + skinWidth, out h) && Vector3.Angle(h.normal, Vector3.up) > slopeLimit)
                {
                    float go = Math.Max(0, h.distance - skinWidth);
                    Vector3 n = new Vector3(h.normal.x, 0, h.normal.z).normalized, rest = side * (1 - go / len);
                    pos += side * (go / len);
                    side = rest - n * Vector3.Dot(rest, n);
                    len = side.magnitude;
                    f |= CollisionFlags.Sides;
                    Report(h.collider);
                    continue;
                }
                pos += side;
                break;
            }
            pos.y += motion.y;
            Vector3 top = a + (pos - start);
            float feet = b.y - r + pos.y - start.y;
            // Ground and ceiling are found by one thin probe along the vertical through the top
            // sphere's centre, so an edge under only the rounded rim does not count as ground
            // here, unlike Unity, whose capsule can stand on it.
            if (Probe(new[] { top }, Vector3.down, 0, top.y - feet + skinWidth, out h) && (motion.y <= 0 || feet < h.point.y))
            {
                pos.y += Math.Max(0, h.point.y - feet);
                f |= CollisionFlags.Below;
                Report(h.collider);
            }
            else if (motion.y > 0 && Probe(new[] { top }, Vector3.up, 0, r, out h))
            {
                pos.y -= top.y + r - h.point.y;
                f |= CollisionFlags.Above;
                Report(h.collider);
            }
            transform.position = pos;
            isGrounded = (f & CollisionFlags.Below) != 0;
            return f;
        }
    }
}
