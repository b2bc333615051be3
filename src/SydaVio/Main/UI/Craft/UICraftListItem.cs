/*
 * Shows one recipe as a list row with an icon, a name and the possible craft count in brackets,
 * and reports presses upward by message so an ancestor can react.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SydaVio.Services.Craft;
using SydaVio.Extensions.Components.Inventory;
namespace SydaVio.Main.UI.Craft
{
    public class UICraftListItem : MonoBehaviour, IPointerDownHandler
    {
        public CraftRecipe recipe;

        private Text item;
        private Text count;
        private Image icon;

        public void Awake()
        {
            item = transform.FindChild("name").GetComponent<Text>();
            count = transform.FindChild("count").GetComponent<Text>();
            icon = transform.FindChild("icon").GetComponent<Image>();
        }

        public void Setup(CraftRecipe recipe)
        {
            // UpdateCount and GetCategory read this field, so Setup must run before either of
            // them.
            this.recipe = recipe;

            icon.sprite = recipe.GetResultItem().GetItemIconForInventory();
            item.text = recipe.GetResultItem().GetTextName();
            // Example: a possible craft count of 3 shows as [3].
            count.text = string.Format("[{0}]", recipe.GetPossibleCraftCount());
        }

        public void UpdateCount()
        {
            count.text = string.Format("[{0}]", recipe.GetPossibleCraftCount());
        }

        public string GetCategory()
        {
            return recipe.GetCategory();
        }

        public void OnFetch()
        {
            gameObject.SetActive(true);
        }

        public void OnRelease()
        {
            gameObject.SetActive(false);
        }

        public void Select(bool flag)
        {
            // A selected row gets full renderer alpha and full group alpha. An unselected row gets
            // renderer alpha 0 and group alpha 0.6, which fades the whole row including its
            // children.
            GetComponent<CanvasRenderer>().SetAlpha(flag ? 1 : 0);
            GetComponent<CanvasGroup>().alpha = flag ? 1f : .6f;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Sends the message three levels up with this row's GameObject; DontRequireReceiver
            // means no error is raised when nothing there handles OnCraftItemClick.
            transform.parent.parent.parent.SendMessage("OnCraftItemClick", gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }
}
