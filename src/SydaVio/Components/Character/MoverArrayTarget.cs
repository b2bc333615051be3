using UnityEngine;

namespace SydaVio.Components.Character
{
    // The goal is points[0]; the others are passed on the way, the last one first.
    public class MoverArrayTarget : MoverTarget
    {
        /// <summary>
        /// Order matters: the goal comes first, the next point to pass comes last.
        /// </summary>
        private readonly Transform[] points;

        public MoverArrayTarget(Transform[] points, float distance) : base(distance)
        {
            this.points = points;
            // Called here rather than in the base constructor, because GetRoutePosition reads
            // points.
            Remember();
        }

        public Transform[] GetPoints()
        {
            return points;
        }

        public override Vector3 GetPosition()
        {
            return points[0].position;
        }

        protected override Vector3 GetRoutePosition()
        {
            // Change checks follow the next point to pass, not the goal.
            return points[points.Length - 1].position;
        }
    }
}
