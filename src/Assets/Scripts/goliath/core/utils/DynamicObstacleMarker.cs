using UnityEngine;

namespace Assets.Scripts.goliath.core.utils
{
    // Marks a rectangle of a construction that blocks paths: `size` (x, z) around `offset` (x, z) in the
    // construction's space, or around the marker's own local position; `sensitivity` widens the blocked cells.
    public class DynamicObstacleMarker : MonoBehaviour
    {
        public Vector2 offset;
        /// <summary>
        /// Defaults to 1 × 1, so an unedited marker still covers a unit rectangle.
        /// </summary>
        public Vector2 size = Vector2.one;
        public bool useNativeLocalPosition;
        public float sensitivity = 1f;
    }
}
