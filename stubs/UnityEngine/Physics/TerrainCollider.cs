// Stand-in for Unity's TerrainCollider (UnityEngine): the height surface of the Terrain on the same object.
using System;

namespace UnityEngine
{
    public class TerrainCollider : Collider
    {
        /// <summary>
        /// The height data comes from the Terrain on the same object, whereas Unity's
        /// TerrainCollider collides with the data in its own terrainData property.
        /// </summary>
        TerrainData Data { get { Terrain t = gameObject.GetComponent<Terrain>(); return t == null ? null : t.terrainData; } }

        // Surface height at p, or -infinity outside the terrain's square.
        float Ground(Vector3 p)
        {
            TerrainData d = Data;
            Vector3 o = transform.position;
            if (d == null) return o.y;
            Vector3 s = d.size;
            if (p.x < o.x || p.x > o.x + s.x || p.z < o.z || p.z > o.z + s.z) return float.NegativeInfinity;
            return o.y + d.GetInterpolatedHeight((p.x - o.x) / s.x, (p.z - o.z) / s.z);
        }

        // Marches the ray through the terrain's box in half-cell steps, then halves the step that crosses the surface.
        internal override bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            t = -1; n = -d;
            Func<float, float> above = k => { Vector3 p = o + d * k; return p.y - r - Ground(p); };
            if (above(0) <= 0) return true;
            TerrainData data = Data;
            float t0 = 0, t1;
            if (data == null)
            {
                if (d.y > -1e-6f) return false;
                t1 = (o.y - r - transform.position.y) / -d.y;
            }
            else
            {
                Vector3 mn = transform.position - new Vector3(0, r, 0), mx = transform.position + data.size + new Vector3(0, r, 0);
                float[] lo = V(o), ld = V(d), a = V(mn), b = V(mx);
                t1 = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ld[i]) < 1e-8f) { if (lo[i] < a[i] || lo[i] > b[i]) return false; continue; }
                    float u = (a[i] - lo[i]) / ld[i], v = (b[i] - lo[i]) / ld[i];
                    t0 = Math.Max(t0, Math.Min(u, v)); t1 = Math.Min(t1, Math.Max(u, v));
                }
                if (t0 > t1) return false;
                float step = Math.Max(0.05f, 0.5f * Math.Min(data.size.x, data.size.z) / Math.Max(1, data.heightmapResolution - 1));
                float prev = t0, cur = t0;
                while (above(cur) > 0)
                {
                    if (cur >= t1) return false;
                    prev = cur; cur = Math.Min(t1, cur + step);
                }
                t0 = prev; t1 = cur;
                for (int i = 0; i < 24; i++) { float m = (t0 + t1) * 0.5f; if (above(m) > 0) t0 = m; else t1 = m; }
            }
            t = t1;
            Vector3 q = o + d * t;
            const float e = 0.5f;
            float gx = Ground(q - new Vector3(e, 0, 0)) - Ground(q + new Vector3(e, 0, 0)), gz = Ground(q - new Vector3(0, 0, e)) - Ground(q + new Vector3(0, 0, e));
            // The normal is estimated from heights half a metre to either side, not taken from the
            // terrain's triangles as Unity's hit normal is.
            n = float.IsInfinity(gx) || float.IsInfinity(gz) ? Vector3.up : new Vector3(gx, 2 * e, gz).normalized;
            return true;
        }

        public override Vector3 ClosestPoint(Vector3 p)
        {
            float g = Ground(p);
            return p.y > g && !float.IsInfinity(g) ? new Vector3(p.x, g, p.z) : p;
        }

        public override Bounds bounds
        {
            get { TerrainData d = Data; Vector3 s = d == null ? Vector3.zero : d.size; return new Bounds(transform.position + s * 0.5f, s); }
        }
    }
}
