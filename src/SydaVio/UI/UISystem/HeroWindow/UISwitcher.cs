/*
 * A pair of arrows around a slot image. Clicking either arrow broadcasts EVENT_SWITCHER_ACTION
 * with this switcher and a direction of -1 for left or +1 for right. SetFocus makes the arrows
 * fully opaque when focused and dims them to 0.2 alpha otherwise; Awake starts them dimmed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using SydaVio.Core;

namespace SydaVio.UI.UISystem.HeroWindow
{
    class UISwitcher : MonoBehaviour
    {
        public const string EVENT_SWITCHER_ACTION = "EVENT_SWITCHER_ACTION";

        private Image m_PointerLeft;
        private Image m_PointerRight;
        private Image m_Icon;

        public void Awake() 
	    {
            m_PointerLeft = transform.Find("pointer-left").GetComponent<Image>();
            m_PointerRight = transform.Find("pointer-right").GetComponent<Image>();
            m_Icon = transform.Find("slot").GetComponent<Image>();

            SetFocus(false);

            m_PointerLeft.GetComponent<Button>().onClick.AddListener(() =>
            {
                GlobalEvents.Execute(EVENT_SWITCHER_ACTION, this, -1);
            });

            m_PointerRight.GetComponent<Button>().onClick.AddListener(() =>
            {
                GlobalEvents.Execute(EVENT_SWITCHER_ACTION, this, 1);
            });
        }

        public void SetFocus(bool flag)
        {
            // A duration of zero applies the new alpha at once.
            m_PointerLeft.CrossFadeAlpha(flag ? 1f : 0.2f, 0f, true);
            m_PointerRight.CrossFadeAlpha(flag ? 1f : 0.2f, 0f, true);
        }
    }
}
