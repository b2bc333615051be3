/*
 * Shows one recipe in the craft list. Setup must run first: it stores the recipe and sets the icon
 * from the result item, then Refresh writes the translated name followed by the possible craft
 * count and greys the entry when nothing can be crafted. IsPassFilter decides whether the entry
 * belongs to a chosen category, and SetFocus shows the focus highlight through the background
 * alpha.
 */
using UnityEngine;
using SydaVio.Services.Craft;
using UnityEngine.UI;
using SydaVio.Services;

namespace SydaVio.UI.UISystem.CampWindow
{
    class UIRecipeItem : MonoBehaviour
    {
        Image m_Icon;
        Text m_Text;
        Image m_Image;
        CraftRecipe m_Recipe;

        public void Awake()
        {
            m_Image = GetComponent<Image>();
            m_Icon = transform.FindChild("icon").GetComponent<Image>();
            m_Text = transform.FindChild("name").GetComponent<Text>();
        }

        public void Setup(CraftRecipe recipe)
        {
            m_Recipe = recipe;
            m_Icon.sprite = m_Recipe.GetResultItem(false).GetItemIconForInventory();
            // The count is recomputed on every Refresh, so the entry can be refreshed after
            // inventory changes without calling Setup again.
            Refresh();
        }

        public void Refresh()
        {
            var count = m_Recipe.GetPossibleCraftCount();
            // The count is appended in brackets, so a recipe craftable 3 times reads as its
            // translated name followed by " [3]".
            m_Text.text = TranslationsDataBase.GetString(m_Recipe.GetResultItem(false).GetTextName()) + string.Format(" [{0}]", count);

            if (count > 0)
            {
                m_Text.color = Color.white;
                m_Icon.color = Color.white;
            }
            else
            {
                m_Text.color = Color.grey;
                m_Icon.color = Color.grey;
            }
        }

        public bool IsPassFilter(string filter)
        {
            // The category must match exactly, but the all-categories key is compared upper-cased,
            // so "_filter_all" also matches. In both cases the recipe must be visible.
            return (m_Recipe.GetCategory() == filter || filter.ToUpper() == "_FILTER_ALL") && m_Recipe.IsVisible();
        }

        public string GetCategory()
        {
            return m_Recipe.GetCategory();
        }

        public CraftRecipe GetRecipe()
        {
            return m_Recipe;
        }

        public void SetFocus(bool focus)
        {
            // The background image acts as the focus highlight: alpha 1 when focused and fully
            // transparent otherwise.
            m_Image.color = new Color(1, 1, 1, focus ? 1 : 0);
        }
    }
}
