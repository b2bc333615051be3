// Stand-in for Unity's ControllerColliderHit (UnityEngine): what CharacterController.Move reports to OnControllerColliderHit.
namespace UnityEngine
{
    public class ControllerColliderHit
    {
        internal Collider hit;
        public GameObject gameObject { get { return hit == null ? null : hit.gameObject; } }
    }
}
