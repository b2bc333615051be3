/*
 * Shows one craft category entry with its translated name. GetCategory returns the untranslated
 * key passed to Setup, so filtering uses the key rather than the displayed text.
 */
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Services;

namespace SydaVio.UI.UISystem.CampWindow
{
    class UICategoryItem : MonoBehaviour
    {
        string m_OriginalText;
        Text m_Text;

        public void Awake()
        {
            m_Text = transform.FindChild("name").GetComponent<Text>();
        }

        public void Setup(string name)
        {
            m_OriginalText = name;
           
            m_Text.text = TranslationsDataBase.GetString(name);
        }

        public string GetCategory()
        {
            return m_OriginalText;
        }
    }
}
