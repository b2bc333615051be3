// Stand-in for Unity's Collision (UnityEngine): what OnCollisionEnter receives.
namespace UnityEngine
{
    public class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
    }
}
