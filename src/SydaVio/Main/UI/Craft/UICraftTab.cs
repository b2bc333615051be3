/*
 * Forwards a pointer press on a tab to its parent as an OnTabClick message carrying the tab's own
 * transform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace SydaVio.Main.UI.Craft
{
    public class UICraftTab : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            transform.parent.SendMessage("OnTabClick", transform);
        }
    }
}
