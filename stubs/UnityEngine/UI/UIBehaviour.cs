// Stand-in for Unity's UIBehaviour (UnityEngine.EventSystems).
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}
