/*
 * A tab header that dims or highlights itself when selected and reports clicks upward. On pointer
 * down it sends "OnTabClicked" with its sibling index to its grandparent, which is expected to
 * call Select on the tabs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaVio.UI
{
    public class UITab : MonoBehaviour, IPointerDownHandler
    {
        public void Select(bool flag)
        {
            // Unselected tabs show at half alpha with gray text and no outline.
            GetComponent<CanvasRenderer>().SetAlpha(flag ? 1f : 0.5f);
            Text txt = GetComponentInChildren<Text>();
            txt.color = flag ? Color.white : Color.gray;
            GetComponentInChildren<Outline>().enabled = flag;
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            // The sibling index serves as the tab number, so the tab order in the hierarchy
            // defines the numbering.
            transform.parent.parent.SendMessage("OnTabClicked", transform.GetSiblingIndex());
        }
    }
}
