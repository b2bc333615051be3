using UnityEngine;

namespace SydaVio.UI.UISystem
{
    // Marks a part of a window (a tab button, an icon) with an id and the object it stands for; windows find
    // their parts by it.
    public class UIRefHelper : MonoBehaviour
    {
        public string id;

        public GameObject reference;
    }
}
