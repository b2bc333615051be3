/*
 * Each Update tests the sphere with IsInView. It calls OnFrustumEntityState on the owner's
 * BaseEntity only on the first frame after enabling and whenever the result flips, so the entity
 * hears transitions and not a call every frame. The main camera is cached in static fields shared
 * by all instances.
 */
using UnityEngine;

// The visibility sphere of an entity (a child named "frustum"): each frame it tests the sphere against the main
// camera's view and tells its entity (BaseEntity.OnFrustumEntityState) when it comes into or goes out of view.
public class FrustumEntity : MonoBehaviour
{
    public float radius;
    public GameObject owner;

    private bool m_Sent;
    private bool m_State;
    private BaseEntity m_Entity;

    private static Camera s_Camera;
    private static int s_CameraFrame = -1;

    public void Setup(float radius, GameObject owner)
    {
        this.radius = radius;
        this.owner = owner;
        gameObject.layer = LayerMask.NameToLayer("FrustumEntity");
    }

    /// <summary>
    /// Clearing m_Sent makes the next Update report its state even when it matches the one last
    /// sent before the object was disabled, so a re-enabled entity is told again where it stands.
    /// </summary>
    void OnEnable()
    {
        m_Sent = false;
    }

    void Update()
    {
        if (owner == null)
        {
            return;
        }
        bool state = IsInView();
        if (m_Sent && state == m_State)
        {
            return;
        }
        if (m_Entity == null)
        {
            m_Entity = owner.GetComponent<BaseEntity>();
        }
        if (m_Entity != null)
        {
            m_Entity.OnFrustumEntityState(state);
        }
        m_State = state;
        m_Sent = true;
    }

    private bool IsInView()
    {
        // Camera.main is looked up at most once per frame for all instances; a destroyed camera
        // compares equal to null, so it is fetched again at once.
        if (s_CameraFrame != Time.frameCount || s_Camera == null)
        {
            s_Camera = Camera.main;
            s_CameraFrame = Time.frameCount;
        }
        Camera cam = s_Camera;
        if (cam == null)
        {
            return false;
        }
        // The offset is turned into camera space: z is depth along the view, x and y are sideways.
        Vector3 p = Quaternion.Inverse(cam.transform.rotation) * (transform.position - cam.transform.position);
        // The radius is scaled by the largest lossy scale axis, e.g. radius 2 with scale (1, 3, 1)
        // gives 6.
        float r = radius * Mathf.Max(Mathf.Max(transform.lossyScale.x, transform.lossyScale.y), transform.lossyScale.z);
        if (p.z < cam.nearClipPlane - r || p.z > cam.farClipPlane + r)
        {
            return false;
        }
        if (cam.orthographic)
        {
            return Mathf.Abs(p.x) <= cam.orthographicSize * cam.aspect + r && Mathf.Abs(p.y) <= cam.orthographicSize + r;
        }
        // For a side plane of slope tx, (|x| - z*tx) / sqrt(1 + tx*tx) is the centre's distance
        // outside it, so the sphere touches the view when that is at most r. At a 60 degree field
        // of view ty is about 0.577.
        float ty = (float)System.Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float tx = ty * cam.aspect;
        return Mathf.Abs(p.x) - p.z * tx <= r * Mathf.Sqrt(1f + tx * tx) && Mathf.Abs(p.y) - p.z * ty <= r * Mathf.Sqrt(1f + ty * ty);
    }
}
