/*
 * Forwards a pointer press on the filter label as an OnFilterClick message to the object four
 * parents up, where UICraftWindow's public OnFilterClick can receive it by name.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SydaVio.UI.Craft {
  public class UIFilterSelect : MonoBehaviour, IPointerDownHandler {
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {
      this.transform.parent.parent.parent.parent.SendMessage("OnFilterClick");
    }
  }
}
