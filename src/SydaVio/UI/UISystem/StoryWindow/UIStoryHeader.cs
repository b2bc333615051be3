/*
 * Header control: SetText looks up its argument as a translation key and writes the result into
 * the first child Text.
 */
using SydaVio.UI.UISystem.Base;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.StoryWindow
{
    class UIStoryHeader : UIControl
    {
        Text m_Text;

        public override void Awake()
        {
            base.Awake();
            m_Text = GetComponentInChildren<Text>();
        }

        public void SetText(string text)
        {
            m_Text.text = TranslationsDataBase.GetString(text, true);
        }

    }
}
