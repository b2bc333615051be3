/*
 * Shows a money count and plays a short punch effect. Punch() resets timeout to zero. Update then
 * advances it ten units per second and feeds its sine into Punch(float), which scales the children
 * up to 1.1 and tints them toward red. Once timeout reaches pi, after about 0.31 s, the effect
 * ends and the children are reset; -1 means idle.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SydaVio.UI.UISystem.Base;

namespace SydaVio.UI.UISystem.HeroWindow
{
    class UIMoneyControl : UIControl
    {
        private Text m_Text;

        public override void Awake()
        {
            base.Awake();
            m_Text = GetComponentInChildren<Text>();
            m_Text.text = "0";
        }

        public void SetMoneyCount(int count)
        {
            m_Text.text = count.ToString();
        }

        public void Punch(float val)
        {
            foreach (Transform child in transform)
            {
                // A val of 1 gives scale 1.1 and full red; a val of 0 gives scale 1 and white.
                child.GetComponent<RectTransform>().localScale = Vector3.one * ((1.0f) + val * 0.1f);
                child.GetComponent<CanvasRenderer>().SetColor(Color.Lerp(Color.white, Color.red, val));
            }
        }

        public void Punch()
        {
            timeout = 0.0f;
        }

        float timeout = -1.0f;

        public void Update()
        {
            if (timeout > -1.0f)
            {
                timeout += Time.deltaTime * 10.0f;
                Punch(Mathf.Sin(timeout));
                if (timeout >= Mathf.PI)
                {
                    timeout = -1.0f;
                    Punch(0.0f);
                }
            }
        }
    }
}
