// Stand-in for Unity's Shadow mesh effect (UnityEngine.UI).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
    }
}
