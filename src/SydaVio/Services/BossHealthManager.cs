/*
 * Drives an on-screen boss health bar. OnServiceStart finds the "uiBossHealth" object and its Icon
 * and Bar images, then hides the panel. SetFollow binds a boss entity, loads its icon and shows
 * the panel. While the panel is active, Update copies the boss's health percentage into the bar's
 * fill each frame.
 */
using SydaVio.Core;
using SydaVio.UI.UISystem;
using SydaVio.WorldGenerator;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Components.Character;
namespace SydaVio.Services
{
	internal class BossHealthManager : BaseService
	{
		private GameObject m_Parent;
		private Image m_Icon;
		private Image m_Bar;
		private GameEntity m_Boss;
		private HealthComponent m_BossHealthComponent;
		public override void OnServiceStart()
		{
			base.OnServiceStart();
			m_Parent = GameObject.Find("uiBossHealth");
			m_Icon = m_Parent.transform.FindChild("Icon").GetComponent<Image>();
			m_Bar = m_Parent.transform.FindChild("Bar").GetComponent<Image>();
			SetActive(false);
		}
		public void SetActive(bool flag)
		{
			if (m_Parent != null)
			{
				m_Parent.SetActive(flag);
			}
		}
		/// <summary>
		/// Caches the health component once so Update does not look it up every frame; the icon
		/// path comes from the boss config, with a built-in default.
		/// </summary>
		public void SetFollow(GameEntity boss){
			m_Boss = boss;
			m_BossHealthComponent = boss.GetComponent<HealthComponent>();
			SetupIcon(m_Boss.config.GetString("bossIconPath", "data/textures/icons/bosses/iglocin.png"));
			SetActive(true);
		}
		public void SetupIcon(string spritePath)
		{
			if (m_Icon != null)
			{
				m_Icon.sprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(spritePath);
			}
		}
		public void SetupAmount(float amount)
		{
			if (m_Bar != null)
			{
				m_Bar.fillAmount = amount;
			}
		}
		public override bool NeedUpdate()
		{
			return true;
		}
		public override void Update()
		{
			base.Update();
			if (m_Boss != null && m_BossHealthComponent != null && m_Parent.activeSelf)
			{
				m_Bar.fillAmount = m_BossHealthComponent.GetPercentAmount();
			}
		}
	}
}
