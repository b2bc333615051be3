/*
 * Contract for a circular 2D item: a position plus a radius, intersection tests against circles or
 * other items, and a stored index array.
 */
using UnityEngine;

namespace SydaVio.NewScattering
{

    public interface ISpatialData
    {
        Vector2 GetPosition();

        float GetRadius();

        void SetupIndices(int[] indices);

        int[] GetIndices();

        bool IntersectsWith(Vector2 position, float radius);

        bool IntersectsWith(ISpatialData spatialData);
    }
}
