/*
 * A pair of VoronoiPoints whose Move does nothing; subclasses override it to push p1.
 */
using UnityEngine;

namespace SydaVio.WorldGenerator.Utils
{
    public class Joint
    {
        internal VoronoiPoint p1;
        internal VoronoiPoint p2;

        public Joint(VoronoiPoint p1, VoronoiPoint p2) 
        {
            this.p1 = p1;
            this.p2 = p2;
        }

        public virtual void Move()
        {
        }
    }
}
