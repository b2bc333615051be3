using UnityEngine;

// The capsule colliders that give an entity its shape for distance checks (DistanceHelper); by default those under it.
public class CapsuleShapeContainer : MonoBehaviour
{
    public CapsuleCollider[] shapes;

    void Awake()
    {
        if (shapes == null || shapes.Length == 0)
        {
            // Colliders set in the inspector win; otherwise every capsule collider below, inactive
            // ones included.
            shapes = GetComponentsInChildren<CapsuleCollider>(true);
        }
    }
}
