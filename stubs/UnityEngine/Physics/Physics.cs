// Stand-in for Unity's Physics (UnityEngine): queries answered from the enabled colliders on active objects, by shape; no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        internal const int DefaultRaycastLayers = -5, AllLayers = -1;
        const float Inf = float.PositiveInfinity;
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        internal static IEnumerable<Collider> Live(int mask, bool triggers = true)
        {
            Collider.all.RemoveAll(c => c.destroyed);
            foreach (Collider c in Collider.all.ToArray())
            {
                if (c.enabled && c.gameObject.activeInHierarchy && (mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger))
                    yield return c;
            }
        }

        // Every collider that a sphere of radius r, swept from each origin along dir, meets within max; nearest first.
        // A query made by a character controller (self) passes over its own hierarchy and the colliders it ignores.
        internal static List<RaycastHit> Cast(Vector3[] origins, Vector3 dir, float r, float max, int mask, bool triggers = true, Collider self = null)
        {
            var list = new List<RaycastHit>();
            float len = dir.magnitude;
            if (len < 1e-8f) return list;
            Vector3 d = dir / len;
            foreach (Collider c in Live(mask, triggers))
            {
                if (self != null && (c.transform.IsChildOf(self.transform) || ignored.Contains((self, c)) || (c is CharacterController cc && !cc.detectCollisions))) continue;
                RaycastHit best = default(RaycastHit), h;
                bool any = false;
                foreach (Vector3 o in origins)
                {
                    if (c.Cast(o, d, r, max, r <= 0 || self != null, out h) && (!any || h.distance < best.distance)) { best = h; any = true; }
                }
                if (any) list.Add(best);
            }
            list.Sort((a, b) => a.distance.CompareTo(b.distance));
            return list;
        }

        static bool First(List<RaycastHit> l, out RaycastHit hit)
        {
            hit = l.Count > 0 ? l[0] : default(RaycastHit);
            return l.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers)
        {
            return First(Cast(new[] { origin }, direction, 0, maxDistance, layerMask), out hitInfo);
        }

        public static bool Raycast(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit h;
            return Raycast(ray.origin, ray.direction, out h, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        /// <summary>
        /// Hits come back sorted nearest first here, while Unity's RaycastAll gives them in no set
        /// order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers)
        {
            return Cast(new[] { ray.origin }, ray.direction, 0, maxDistance, layerMask).ToArray();
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers)
        {
            return First(Cast(new[] { ray.origin }, ray.direction, radius, maxDistance, layerMask), out hitInfo);
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Inf, int layerMask = DefaultRaycastLayers)
        {
            return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers)
        {
            return Cast(new[] { origin }, direction, radius, maxDistance, layerMask).ToArray();
        }

        // The capsule is swept as a row of spheres along its axis, at most a radius apart.
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers)
        {
            return Cast(CapsuleSpheres(point1, point2, radius), direction, radius, maxDistance, layerMask).ToArray();
        }

        internal static Vector3[] CapsuleSpheres(Vector3 a, Vector3 b, float radius)
        {
            int n = 1 + (int)Math.Min(64, Math.Ceiling((b - a).magnitude / Math.Max(radius, 1e-3f)));
            var o = new Vector3[n + 1];
            for (int i = 0; i <= n; i++) o[i] = Vector3.Lerp(a, b, (float)i / n);
            return o;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var list = new List<Collider>();
            foreach (Collider c in Live(layerMask))
            {
                if ((c.ClosestPoint(position) - position).magnitude <= radius) list.Add(c);
            }
            return list.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            return OverlapSphere(position, radius, layerMask).Length > 0;
        }

        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // Trigger contacts, after each physics step: a trigger collider on an object with a Rigidbody (as Unity needs)
        // and a collider that came to overlap it each get OnTriggerEnter(the other collider), once per contact.
        internal static void StepTriggers()
        {
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider t in Live(AllLayers))
            {
                if (!t.isTrigger || t.GetComponent<Rigidbody>() == null) continue;
                Bounds b = t.bounds;
                // The trigger's volume is taken as a sphere at its bounds' centre with its
                // smallest half-extent, not as its real shape the way Unity tests it.
                foreach (Collider o in OverlapSphere(b.center, Math.Min(b.extents.x, Math.Min(b.extents.y, b.extents.z))))
                {
                    if (o.transform.IsChildOf(t.transform) || GetIgnoreCollision(t, o)) continue;
                    now.Add((t, o));
                    if (touching.Contains((t, o))) continue;
                    // Only OnTriggerEnter is sent here, while Unity also sends OnTriggerStay while
                    // the overlap lasts and OnTriggerExit when it ends.
                    t.gameObject.SendMessage("OnTriggerEnter", o, SendMessageOptions.DontRequireReceiver);
                    if (!t.destroyed && !o.destroyed) o.gameObject.SendMessage("OnTriggerEnter", t, SendMessageOptions.DontRequireReceiver);
                }
            }
            touching = now;
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return ignored.Contains((collider1, collider2));
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }
    }
}
