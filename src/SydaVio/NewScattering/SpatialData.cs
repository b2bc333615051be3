/*
 * A circle on the plane with a movable centre and a fixed radius, plus the cell indices a spatial
 * hash map last filed it under, stored through SetupIndices and read back by GetIndices.
 */
using UnityEngine;

namespace SydaVio.NewScattering
{
    // A circle on the plane that a SpatialHashMap can hold.
    public class SpatialData : ISpatialData
    {
        public Vector2 position;
        private readonly float radius;
        private int[] m_Indices;

        public SpatialData(Vector2 position, float radius)
        {
            this.position = position;
            this.radius = radius;
        }

        public Vector2 GetPosition()
        {
            return position;
        }

        public float GetRadius()
        {
            return radius;
        }

        public void SetupIndices(int[] indices)
        {
            m_Indices = indices;
        }

        public int[] GetIndices()
        {
            return m_Indices;
        }

        public bool IntersectsWith(Vector2 position, float radius)
        {
            // Overlap needs the centre distance strictly below the radius sum: radii 1 and 1 with
            // centres 2 apart give 2 < 2, false, so touching circles do not meet.
            return Vector2.Distance(position, this.position) < radius + this.radius;
        }

        public bool IntersectsWith(ISpatialData spatialData)
        {
            return IntersectsWith(spatialData.GetPosition(), spatialData.GetRadius());
        }
    }
}
