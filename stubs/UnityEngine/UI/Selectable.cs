// Stand-in for Unity's Selectable (UnityEngine.UI).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public virtual bool IsInteractable() { return interactable && CanvasGroup.Allows(transform, false); }
    }
}
