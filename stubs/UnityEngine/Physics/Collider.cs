// Stand-in for Unity's Collider (UnityEngine): a shape that the Physics queries test rays and spheres against.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        // Every collider made, for the Physics queries (destroyed ones are dropped as they are met).
        internal static readonly List<Collider> all = new List<Collider>();

        public Collider() { all.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // The shape as a box: world centre, rotation, half extents. Box-shaped colliders override this.
        internal virtual void Box(out Vector3 c, out Quaternion q, out Vector3 h)
        {
            c = transform.position; q = transform.rotation; h = Vector3.zero;
        }

        // Entry distance t along unit direction d of a sphere of radius r moving from o; t < 0 when o starts inside.
        internal virtual bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            Vector3 c, h; Quaternion q;
            Box(out c, out q, out h);
            Quaternion iq = Quaternion.Inverse(q);
            float[] lo = V(iq * (o - c)), ld = V(iq * d), e = V(h);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0;
            t = 0; n = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float ext = e[i] + r;
                if (Math.Abs(ld[i]) < 1e-8f)
                {
                    if (Math.Abs(lo[i]) > ext) return false;
                    continue;
                }
                float t1 = (-ext - lo[i]) / ld[i], t2 = (ext - lo[i]) / ld[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = ld[i] > 0 ? -1 : 1; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmax < 0) return false;
            if (axis < 0 || tmin < 0) { t = -1; n = -d; return true; }
            t = tmin;
            n = q * new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
            return true;
        }

        /// <summary>
        /// Bounds are computed here even when the collider is disabled or its object inactive,
        /// where Unity gives an empty box in those cases.
        /// </summary>
        public virtual Bounds bounds
        {
            get
            {
                Vector3 c, h; Quaternion q;
                Box(out c, out q, out h);
                Vector3 x = q * new Vector3(h.x, 0, 0), y = q * new Vector3(0, h.y, 0), z = q * new Vector3(0, 0, h.z);
                Vector3 ext = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
                return new Bounds(c, ext * 2);
            }
        }

        public virtual Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c, h; Quaternion q;
            Box(out c, out q, out h);
            Vector3 l = Quaternion.Inverse(q) * (p - c);
            return c + q * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(ray.origin, ray.direction.normalized, 0, maxDistance, true, out hitInfo);
        }

        // A ray, or a character controller's probe (skipInside), passes over a shape it starts in.
        internal bool Cast(Vector3 o, Vector3 d, float r, float max, bool skipInside, out RaycastHit hit)
        {
            float t; Vector3 n;
            hit = default(RaycastHit);
            if (!Sweep(o, d, r, out t, out n) || t > max) return false;
            if (t < 0)
            {
                if (skipInside) return false;
                hit = new RaycastHit { point = ClosestPoint(o), normal = -d, distance = 0, collider = this };
                return true;
            }
            hit = new RaycastHit { point = o + d * t - n * r, normal = n, distance = t, collider = this };
            return true;
        }

        internal Vector3 Scale { get { Vector3 s = transform.lossyScale; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }

        internal static float[] V(Vector3 v) { return new[] { v.x, v.y, v.z }; }

        // A capsule of local centre, radius, height and axis (0 x, 1 y, 2 z) in world space: segment a-b and radius.
        internal void CapsuleWorld(Vector3 center, float radius, float height, int dir, out Vector3 a, out Vector3 b, out float wr)
        {
            float[] s = V(Scale);
            float sa = s[dir], sr = Math.Max(s[(dir + 1) % 3], s[(dir + 2) % 3]);
            wr = radius * sr;
            float half = Math.Max(0, height * 0.5f * sa - wr);
            Vector3 c = transform.TransformPoint(center);
            Vector3 ax = transform.rotation * new Vector3(dir == 0 ? 1 : 0, dir == 1 ? 1 : 0, dir == 2 ? 1 : 0);
            a = c + ax * half; b = c - ax * half;
        }

        internal static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        internal static bool CapsuleSweep(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float rad, out float t, out Vector3 n)
        {
            t = -1; n = -d;
            if ((o - OnSegment(o, a, b)).magnitude <= rad) return true;
            float best = float.PositiveInfinity;
            SphereT(o, d, a, rad, ref best);
            SphereT(o, d, b, rad, ref best);
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float k2 = baba - bard * bard;
            if (k2 > 1e-8f)
            {
                float k1 = baba * Vector3.Dot(d, oa) - baoa * bard, k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - rad * rad * baba;
                float h = k1 * k1 - k2 * k0;
                if (h >= 0)
                {
                    float tb = (-k1 - (float)Math.Sqrt(h)) / k2, y = baoa + tb * bard;
                    if (tb >= 0 && y > 0 && y < baba && tb < best) best = tb;
                }
            }
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            Vector3 p = o + d * t;
            n = (p - OnSegment(p, a, b)).normalized;
            return true;
        }

        static void SphereT(Vector3 o, Vector3 d, Vector3 c, float rad, ref float best)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), h = b * b - (Vector3.Dot(oc, oc) - rad * rad);
            if (h < 0) return;
            float t = -b - (float)Math.Sqrt(h);
            if (t >= 0 && t < best) best = t;
        }

        internal static Vector3 CapsuleClosest(Vector3 p, Vector3 a, Vector3 b, float rad)
        {
            Vector3 q = OnSegment(p, a, b), v = p - q;
            return v.magnitude <= rad ? p : q + v.normalized * rad;
        }

        internal static Bounds CapsuleBounds(Vector3 a, Vector3 b, float rad)
        {
            Vector3 ext = new Vector3(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y), Math.Abs(a.z - b.z)) * 0.5f + new Vector3(rad, rad, rad);
            return new Bounds((a + b) * 0.5f, ext * 2);
        }
    }
}
