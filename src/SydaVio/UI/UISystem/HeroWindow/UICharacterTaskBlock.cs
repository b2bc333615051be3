/*
 * Runs one task row: Awake finds the check-mark image and text label by child path, then callers
 * toggle the check mark and set the row's text through TranslationsDataBase.
 */
using UnityEngine;
using SydaVio.UI.UISystem.Base;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow
{
	class UICharacterTaskBlock : MonoBehaviour
	{
		Text textField;
		Image checkMark;

		public void Awake()
		{
			checkMark = transform.FindChild("checkbox/check-mark").GetComponent<Image>();
			textField = transform.FindChild("text").GetComponent<Text>();
		}

		public void SetCompleted(bool flag)
		{
			this.checkMark.enabled = flag;
		}

		public void SetText(string text)
		{
			this.textField.text = TranslationsDataBase.GetString(text);
		}
	}
}
