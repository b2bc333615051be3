// Stand-in for Unity's Rigidbody (UnityEngine): holds the velocities that forces change; no simulation moves it.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;

        // The body's inertia is taken as its mass at unit distance from its position.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            float dt = Time.fixedDeltaTime;
            Vector3 dv = mode == ForceMode.Force ? force * (dt / mass) : mode == ForceMode.Acceleration ? force * dt : mode == ForceMode.Impulse ? force / mass : force;
            velocity += dv;
            angularVelocity += Vector3.Cross(position - transform.position, dv);
        }
    }
}
