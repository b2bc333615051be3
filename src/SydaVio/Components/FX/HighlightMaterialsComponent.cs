/*
 * Drives a flash on the materials of every renderer under this object, inactive ones included,
 * through the shader properties "_FlashColor" and "_FlashValue". Flash sets the colour to white,
 * sets the flash value and starts a timer. Update then sets the value each frame to the share of
 * the timer that is left. Materials without a property are skipped.
 */
using UnityEngine;

namespace SydaVio.Components.FX
{
	public class HighlightMaterialsComponent : BaseComponent 
	{
		Renderer[] m_Renderers;
		
		public override void Awake()
		{
			base.Awake();
			
			m_Renderers = GetComponentsInChildren<Renderer>(true);
			
		}
		
		
		public void SetColor(Color c)
		{
			CheckRenderers();
			if(m_Renderers == null)
				return;
			for(int i = 0; i < m_Renderers.Length; i++)
				for(int j = 0; j < m_Renderers[i].materials.Length; j++)
					if(m_Renderers[i].materials[j].HasProperty("_FlashColor") == true)
						m_Renderers[i].materials[j].SetColor("_FlashColor", c);
		}
		
		public void SetFlashValue(float value)
		{
			CheckRenderers();
			for(int i = 0; i < m_Renderers.Length; i++)
				for(int j = 0; j < m_Renderers[i].materials.Length; j++)
					if(m_Renderers[i].materials[j].HasProperty("_FlashValue") == true)
						m_Renderers[i].materials[j].SetFloat("_FlashValue", value);
		}

		/// <summary>
		/// A cached renderer that compares equal to null has been destroyed, so the whole list is
		/// fetched again.
		/// </summary>
		private void CheckRenderers()
		{
			for(int i = 0; i < m_Renderers.Length; i++ )
			{
				if(m_Renderers[i] == null || m_Renderers[i].gameObject == null)
				{
					m_Renderers = GetComponentsInChildren<Renderer>(true);
					return;
				}
			}
		}
		
		float m_CurrentValue = 1.0f;
		float m_Timeout = 0.0f;
		float m_CurrentTimeout = 0.0f;
		
		public void Flash(float timeout = 0.5f, float value = 0.5f)
		{
			CheckRenderers();
			SetColor(Color.white);
			m_Timeout = timeout;
			m_CurrentTimeout = m_Timeout;
			SetFlashValue(value);
		}
		
		public void Update()
		{
			if(m_CurrentTimeout > 0.0f)
			{
				m_CurrentTimeout -= Time.deltaTime;
				if(m_CurrentTimeout < 0.0f)
					m_CurrentTimeout = 0.0f;
				// The fade uses the timer ratio rather than the value passed to Flash. Example:
				// Flash(0.5f, 0.5f) sets 0.5, and on the next frames the value follows the
				// remaining time, reaching 0.5 after 0.25 seconds and 0 at the end.
				SetFlashValue(m_CurrentTimeout / m_Timeout);
			}
		}
		
	}
}
