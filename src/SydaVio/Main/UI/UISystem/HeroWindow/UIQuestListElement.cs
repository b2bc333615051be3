/*
 * Caches the first Text found on the row or its children at Awake, and SetText replaces that
 * label's text.
 */
using UnityEngine;
using UnityEngine.UI;
namespace SydaVio.Main.UI.UISystem.HeroWindow
{
    internal class UIQuestListElement : MonoBehaviour
    {
        private Text text;

        public void Awake()
        {
            text = GetComponentInChildren<Text>();
        }

        public void SetText(string text)
        {
            this.text.text = text;
        }
    }
}
