using UnityEngine;

namespace Assets.Scripts.goliath.core.utils
{
    // An object's own debug log (GameObjectExtensions.Log): each line names the object and the frame.
    public class ObjectLogger : MonoBehaviour
    {
        public void LogMessage(string message)
        {
            // Example line: "[120] Tank: moved", with the frame number first.
            Debug.Log("[" + Time.frameCount + "] " + gameObject.name + ": " + message);
        }
    }
}
