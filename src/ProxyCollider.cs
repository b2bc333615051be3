using UnityEngine;

// A collider on a child object that stands for its entity: hits on it are hits on parrentGameObject.
public class ProxyCollider : MonoBehaviour
{
    public GameObject parrentGameObject;

    /// <summary>
    /// Without an explicit parent, uses the nearest ancestor with a BaseEntity. If there is none,
    /// it returns its own transform.
    /// </summary>
    public Transform GetParrent()
    {
        if (parrentGameObject != null)
        {
            return parrentGameObject.transform;
        }
        for (Transform t = transform.parent; t != null; t = t.parent)
        {
            if (t.GetComponent<BaseEntity>() != null)
            {
                return t;
            }
        }
        return transform;
    }
}
