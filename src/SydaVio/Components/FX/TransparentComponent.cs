/*
 * Fades a model by swapping the materials of its renderers for one shared material that uses the
 * "Transparent/Alpha-falloff" shader. Renderers whose names are listed under the config key
 * "transparentIgnore" are left out. SetValue saves the original material arrays the first time the
 * value drops below 1, sets the alpha of every material slot, and puts the saved arrays back when
 * the value returns to 1.
 */
using System.Collections.Generic;

using UnityEngine;

namespace SydaVio.Components.FX
{
	public class TransparentComponent : BaseComponent {
		
		Shader[] m_OriginalShaders;
		List<Material[]> m_OriginalMaterials;
		Renderer[] m_Renderers;
		
		Shader m_TransparentShader;
		Material m_TransparentMaterial;
		float m_PreviousValue;
		
		public override void Awake()
		{
			base.Awake();
			
			m_Renderers = GetComponentsInChildren<Renderer>(true);
			
			List<Renderer> rends = new List<Renderer>();
			// A renderer is excluded only when its name matches an entry exactly.
			string[] ignore = Entity.config.GetStringArray("transparentIgnore");
			for(int i = 0; i < m_Renderers.Length; i++)
				if(System.Array.IndexOf(ignore, m_Renderers[i].name) < 0)
				{
					rends.Add(m_Renderers[i]);
				}
			m_Renderers = rends.ToArray();
			
			m_TransparentShader = Shader.Find("Transparent/Alpha-falloff");
			
			m_PreviousValue = 1.0f;
			
			// A single material instance is built here and shared by every slot that
			// SetupMaterials fills.
			m_TransparentMaterial = new Material(m_TransparentShader);
			
			CopyShaders();
		}
		
		public void CopyMaterials()
		{
			m_OriginalMaterials = new List<Material[]>(m_Renderers.Length);
			for(int i = 0; i < m_Renderers.Length; i++)
				m_OriginalMaterials.Add(m_Renderers[i].materials);
		}
		
		public void RestoreMaterials()
		{
			for(int i = 0; i < m_Renderers.Length; i++)
				if(m_Renderers[i] != null)
					m_Renderers[i].materials = m_OriginalMaterials[i];
				
		}
		
		public void SetupMaterials(Material material)
		{
			for(int i = 0; i < m_Renderers.Length; i++)
			{
				Material[] m = new Material[m_Renderers[i].materials.Length];
				for(int j = 0; j < m.Length; j++)
					m[j] = material;
				m_Renderers[i].materials = m;
			}
		}
		
		public void CopyShaders()
		{
			m_OriginalShaders = new Shader[m_Renderers.Length];
			for(int i = 0; i < m_Renderers.Length; i++)
			{
				// Records the shader of each renderer's first shared material, one entry per
				// filtered renderer.
				m_OriginalShaders[i] = m_Renderers[i].sharedMaterial.shader;
			}
		}
		
		

		/// <summary>
		/// m_PreviousValue starts at 1 and decides when to swap. Example: SetValue(0.5) from 1
		/// saves and swaps the materials and sets alpha to 0.5. SetValue(0.3) only changes the
		/// alpha. SetValue(1) restores the saved materials, and a second SetValue(1) does nothing.
		/// </summary>
		public void SetValue(float value)
		{
			if(value < 1.0f)
			{
				if(m_PreviousValue >= 1.0f)
				{
					CopyMaterials();
					SetupMaterials(m_TransparentMaterial);
				}
				for(int i = 0; i < m_Renderers.Length; i++)
					for(int j = 0; j < m_Renderers[i].materials.Length; j++)
						m_Renderers[i].materials[j].SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, value));
			}
			else if(m_PreviousValue < 1.0f)
			{
				RestoreMaterials();
			}
			m_PreviousValue = value;
		}
	}
}
