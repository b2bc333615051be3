/*
 * Item tooltip that starts hidden. Show fills the header and description Texts from a slot's item
 * and appears only for a non-empty slot; an empty slot leaves the tooltip as it was.
 */
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.HeroWindow
{
	class UITooltip : UIControl
    {
		private Text m_Header;
            
		private Text m_Description;

        public override void Awake()
        {
			base.Awake();
			m_Header = transform.Find("header").GetComponentInChildren<Text>();
			m_Description = transform.Find("contents").GetComponentInChildren<Text>();

			this.SetActive(false);
        }

		public void Show(UISlot slot)
		{
			if (!slot.IsEmpty())
			{
				this.SetActive(true);
				m_Header.text = slot.GetItem().GetTextName();
				m_Description.text = slot.GetItem().GetDescription();
			}
			
		}

		public void Hide()
		{
			this.SetActive(false);
		}
    }
}
