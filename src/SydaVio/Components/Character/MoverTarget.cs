/*
 * Base for a mover goal: a subclass gives the goal position and optionally a radius, the stop
 * distance is fixed at construction, and a remembered route point tells when the goal has moved
 * far enough to lay a new route.
 */
using UnityEngine;

namespace SydaVio.Components.Character
{
    public abstract class MoverTarget
    {
        private const float changeDistance = 0.5f;

        private readonly float distance;

        private Vector3 previous;

        protected MoverTarget(float distance)
        {
            this.distance = distance;
        }

        public abstract Vector3 GetPosition();

        public virtual float GetRadius()
        {
            return 0f;
        }

        public float GetDistance()
        {
            return distance;
        }

        // The point the route was last laid to; HasChanged moves it when the tracked point has moved away.
        public Vector3 GetPriviousPosition()
        {
            return previous;
        }

        public bool HasChanged()
        {
            Vector3 current = GetRoutePosition();
            // Moves of 0.5 or less report false; a move of 0.6 reports true and becomes the new
            // remembered point.
            if ((current - previous).sqrMagnitude <= changeDistance * changeDistance)
            {
                return false;
            }
            previous = current;
            return true;
        }

        protected virtual Vector3 GetRoutePosition()
        {
            return GetPosition();
        }

        /// <summary>
        /// Subclasses call this at the end of their constructors, since the base constructor runs
        /// before their fields are set and GetRoutePosition reads them.
        /// </summary>
        protected void Remember()
        {
            previous = GetRoutePosition();
        }
    }
}
