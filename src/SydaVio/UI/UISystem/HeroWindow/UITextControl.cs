/*
 * Wraps the first Text under this control, found in Awake, so callers can set its string.
 */
using SydaVio.UI.UISystem.Base;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow
{
	internal class UITextControl: UIControl
	{
		private Text m_Text;

		public override void Awake()
		{
			base.Awake();
			m_Text = base.GetComponentInChildren<Text>();
		}

		public void SetText(string text)
		{
			m_Text.text = text;
		}
	}
}
