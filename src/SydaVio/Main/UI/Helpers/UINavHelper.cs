using UnityEngine;

namespace SydaVio.Main.UI.Helpers
{
    // Set on a UI element: its neighbours for gamepad navigation (null where there is none).
    public class UINavHelper : MonoBehaviour
    {
        public GameObject left;
        public GameObject right;
        public GameObject up;
        public GameObject down;
    }
}
