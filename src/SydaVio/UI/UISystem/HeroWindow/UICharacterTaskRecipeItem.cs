/*
 * Shows one recipe row as an icon and a text label, found at Awake as the children named "icon"
 * and "text", so Setup only works after Awake has run.
 */
using SydaVio.Helpers;
using UnityEngine;
using UnityEngine.UI;


namespace SydaVio.UI.UISystem.HeroWindow
{
	internal class UICharacterTaskRecipeItem : MonoBehaviour
	{
		public void Awake()
		{
			this.image = base.transform.FindChild("icon").GetComponent<Image>();
			this.text = base.transform.FindChild("text").GetComponent<Text>();
		}

		public void Setup(Sprite sprite, string text)
		{
			this.image.sprite = sprite;
			this.text.text = text;
		}

		private Image image;

		private Text text;
	}
}
