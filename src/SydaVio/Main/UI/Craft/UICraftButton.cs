/*
 * Wraps a craft button. A pointer press invokes the OnCraftButtonClick delegate, and SetActive
 * fades the image and label to half alpha and turns their outlines off instead of hiding anything.
 */
using SydaVio.Services.Craft;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace SydaVio.Main.UI.Craft
{
    public class UICraftButton : MonoBehaviour, IPointerDownHandler
    {
        public delegate void CraftButtonDelegate();

        public CraftButtonDelegate OnCraftButtonClick;

        private Image buttonImage;
        private Text buttonText;

        public void Awake()
        {
            buttonImage = transform.FindChild("Image").GetComponentInChildren<Image>();

            buttonText = GetComponentInChildren<Text>();
        }

        public void SetActive(bool flag)
        {
            // Only alpha and outlines change, so the object stays active and keeps receiving
            // presses in both states.
            buttonImage.canvasRenderer.SetAlpha(flag ? 1f : .5f);
            buttonText.canvasRenderer.SetAlpha(flag ? 1f : .5f);

            buttonImage.GetComponent<Outline>().enabled = flag;
            buttonText.GetComponent<Outline>().enabled = flag;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Fires on press rather than on release, and nothing happens when no handler is
            // attached.
            if (OnCraftButtonClick != null) OnCraftButtonClick();
        }
    }
}
