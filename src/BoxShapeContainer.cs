using UnityEngine;

// The box colliders that give an entity its shape for distance checks (DistanceHelper); by default those under it.
public class BoxShapeContainer : MonoBehaviour
{
    public BoxCollider[] boxShapes;

    void Awake()
    {
        // Colliders set in the inspector win; otherwise every box collider below, inactive ones
        // included.
        if (boxShapes == null || boxShapes.Length == 0)
        {
            boxShapes = GetComponentsInChildren<BoxCollider>(true);
        }
    }
}
