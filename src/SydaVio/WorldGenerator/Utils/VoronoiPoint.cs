/*
 * Holds a circle, a position and a radius, tied to a WorldRoom, and exposes it to the spatial hash
 * through ISpatialData. Joints add to force and clear isResolved, and Move later applies the
 * summed force to the position and resets it.
 */
using UnityEngine;
using SydaVio.NewScattering;
using SydaVio.WorldGenerator.Containers;

namespace SydaVio.WorldGenerator.Utils
{
    public class VoronoiPoint : ISpatialData
    {
        internal bool isResolved;
        internal Vector2 force;
        internal bool isNeedCombined = true;
        internal bool isStatic = false;

        private Vector2 m_Position;
        private float m_Radius;

        private int[] m_Indices;

        internal WorldRoom m_Room;

        public VoronoiPoint(Vector2 position, float radius, WorldRoom room)
        {
            m_Position = position;
            m_Radius = radius;

            m_Room = room;
        }
        public VoronoiPoint(float x, float y, float radius, WorldRoom room)
        {
            m_Position = new Vector2(x, y);
            m_Radius = radius;

            m_Room = room;
        }

        public void SetX(float x)
        {
            m_Position.x = x;
        }

        public void SetY(float y)
        {
            m_Position.y = y;
        }

        public Vector2 GetPosition()
        {
            return m_Position;
        }

        public float GetRadius()
        {
            return m_Radius;
        }

        void ISpatialData.SetupIndices(int[] indices)
        {
            m_Indices = indices;
        }

        int[] ISpatialData.GetIndices()
        {
            return m_Indices ;
        }

        /// <summary>
        /// Overlap is strict: centres 30 apart with radii 10 and 20 do not count as intersecting.
        /// </summary>
        bool ISpatialData.IntersectsWith(Vector2 position, float radius)
        {
            return Vector2.Distance(position, m_Position) < radius + m_Radius;
        }

        bool ISpatialData.IntersectsWith(ISpatialData spatialData)
        {
            return Vector2.Distance(spatialData.GetPosition(), m_Position) < spatialData.GetRadius() + m_Radius;
        }

        /// <summary>
        /// Force added by several joints accumulates and is applied here in one step; zeroing it
        /// afterwards keeps the next round from applying it again.
        /// </summary>
        internal void Move()
        {
            m_Position += force;
            force = Vector2.zero;
        }

        internal void DecreaseRadius(float value)
        {
            m_Radius -= value;
        }
    }
}
