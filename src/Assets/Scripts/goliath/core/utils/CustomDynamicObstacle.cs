using Apex.WorldGeometry;
using UnityEngine;

namespace Assets.Scripts.goliath.core.utils
{
    // The game's path blocker (TransformExtensions.LockPath*): blocks a square of side 2 * radius, or an x by z
    // rectangle, around its transform instead of a collider's bounds.
    public class CustomDynamicObstacle : DynamicObstacleBase
    {
        private Vector3 size;

        public void Init(float radius)
        {
            Init(radius * 2f, radius * 2f);
        }

        public void Init(float x, float y)
        {
            // The y extent is fixed at 1, so only x and z shape the blocked area. Example: Init(3)
            // gives a 6 × 6 square.
            size = new Vector3(x, 1f, y);
        }

        protected override bool GetArea(out Bounds area)
        {
            area = new Bounds(transform.position, size);
            // Until Init gives both sides a positive size, the obstacle reports no area.
            return size.x > 0f && size.z > 0f;
        }
    }
}
