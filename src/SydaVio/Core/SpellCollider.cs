using System;
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Core
{
    // A trigger for spells: each physics step it finds the colliders its own collider overlaps and reports them,
    // collision once when one comes in, collisionTriggerStay every step while it stays.
    public class SpellCollider : MonoBehaviour
    {
        public Action<GameObject> collision;

        public Action<GameObject> collisionTriggerStay;

        private HashSet<Collider> inside = new HashSet<Collider>();

        private void FixedUpdate()
        {
            // With no collider or a disabled one, the set empties, so on re-enabling every overlap
            // counts as new and fires collision again.
            Collider own = GetComponent<Collider>();
            HashSet<Collider> now = new HashSet<Collider>();
            if (own != null && own.enabled)
            {
                Bounds bounds = own.bounds;
                // A radius equal to the half-diagonal of the bounds encloses the whole box, e.g.
                // extents (1, 1, 1) give about 1.73. Candidates are then checked exactly by
                // Overlaps.
                foreach (Collider other in Physics.OverlapSphere(bounds.center, bounds.extents.magnitude))
                {
                    // Skips the object's own children and collider pairs set to ignore each other.
                    if (other.transform.IsChildOf(transform) || Physics.GetIgnoreCollision(own, other) || !Overlaps(own, other, bounds.center))
                    {
                        continue;
                    }
                    now.Add(other);
                    // collision fires only on the first step a collider is found;
                    // collisionTriggerStay fires on every step, that first one included.
                    if (!inside.Contains(other) && collision != null)
                    {
                        collision(other.gameObject);
                    }
                    if (collisionTriggerStay != null && other != null)
                    {
                        collisionTriggerStay(other.gameObject);
                    }
                }
            }
            // A collider that leaves and comes back fires collision again.
            inside = now;
        }

        // Alternating closest points of two convex shapes meet when the shapes overlap.
        private static bool Overlaps(Collider a, Collider b, Vector3 start)
        {
            // ClosestPoint returns the point itself when it lies inside, so the loop ends once the
            // points meet. A gap under 0.01 (squared 1e-4) counts as touching, and no meeting
            // within 8 rounds counts as no overlap.
            Vector3 p = b.ClosestPoint(start);
            for (int i = 0; i < 8; i++)
            {
                Vector3 q = a.ClosestPoint(p);
                if ((q - p).sqrMagnitude < 1e-4f)
                {
                    return true;
                }
                p = b.ClosestPoint(q);
            }
            return false;
        }
    }
}
