/*
 * Pulls p1 toward p2 when the gap between their circles is larger than epsilon, adding to p1's
 * pending force and marking it unresolved; p2 itself is never moved here.
 */
using UnityEngine;

namespace SydaVio.WorldGenerator.Utils
{
    public class AttractionJoint : Joint
    {
        private float epsilon;
        public AttractionJoint(VoronoiPoint p1, VoronoiPoint p2, float epsilon = 5) : base(p1, p2) { this.epsilon = epsilon; }

        public override void Move()
        {
            base.Move();

            // Gap between circle edges: centres 100 apart with radii 10 and 20 give 70, so p1 gets
            // about 35 toward p2.
            float dist = Vector2.Distance(p1.GetPosition(), p2.GetPosition()) - (p1.GetRadius() + p2.GetRadius());
            if (dist > epsilon)
            {
                Vector2 forceVec = (p2.GetPosition() - p1.GetPosition());
                forceVec.Normalize();

                forceVec.x += UnityEngine.Random.Range(-0.1f, 0.1f);
                forceVec.y += UnityEngine.Random.Range(-0.1f, 0.1f);

                p1.force += forceVec * (dist / 2);
                p1.isResolved = false;
            }

        }
    }
}
