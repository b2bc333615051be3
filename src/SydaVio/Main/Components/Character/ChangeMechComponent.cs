/*
 * Plays a material switch effect on a character's renderers and can cancel it. Selection attaches
 * an FX to the player and starts a coroutine on GameController. The coroutine appends a change
 * material to every renderer, fades its reflect color in, ramps the base material's _Burn and
 * _Range while fading the overlay out, then strips the overlay. Deselection stops the coroutine
 * and calls Stop, which strips overlays and writes fixed end values. Either way, the
 * ShaderManagerComponent is off during the effect and re-enabled at the end.
 */
namespace SydaVio.Main.Components.Character
{
	using SydaVio.Components;
	using SydaVio.Components.ShaderManagerComponent;
	using SydaVio.Core;
	using SydaVio.Helpers;
	using SydaVio.Services;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System;
	using UnityEngine;

	public class ChangeMechComponent : BaseComponent
	{
		/// <summary>
		/// Non-null once an effect has been started here. It blocks starting a second one and tells
		/// deselection there is one to stop.
		/// </summary>
		private Coroutine selectCoroutine;

		public void OnVisualizeSelection()
		{
			if (this.selectCoroutine == null)
			{
				// An object named "Hero" gets the hero FX and material with no offset; any other
				// object gets the mech variants, raised 3 units.
				FXManager.current.AttachFX(
					this.gameObject.name == "Hero" ? "FX_ChangeHero" : "FX_ChangeMech",
					GameController.instance.playerEntity.cachedTransform,
					this.gameObject.name == "Hero" ? Vector3.zero : Vector3.up * 3.0f, 5.0f, new Quaternion());

				// Runs on GameController, so the coroutine keeps going even if this object is
				// inactive when it starts.
				this.selectCoroutine = GameController.instance.StartCoroutine(this.Select(this.gameObject, this.gameObject.name == "Hero" ? "hero_change" : "mech_change"));
			}
		}

		public void OnVisualizeDeselection()
		{
			if (this.selectCoroutine != null)
			{
				GameController.instance.StopCoroutine(this.selectCoroutine);
				this.selectCoroutine = null;

				this.Stop();
			}
		}

		void ClearMaterial(List<Renderer> renderers)
		{
			for(int i=0;i< renderers.Count;i++)
			{
				if(renderers[i] == null)
				{
					continue;
				}

				var materials = renderers[i].materials;
				// Keeps every material except change overlays. StartsWith is used because the
				// copies returned by Renderer.materials carry an instance suffix on their names.
				materials = Array.FindAll<Material>(materials, IsNot).ToArray();
				renderers[i].materials = materials;
			}
		}

		void Stop()
		{
			List<Renderer> renderers = new List<Renderer>();
			MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>(true);
			SkinnedMeshRenderer[] skinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);

			renderers.AddRange(meshRenderers);
			renderers.AddRange(skinnedMeshRenderers);

			ClearMaterial(renderers);

			for (int i = 0; i < renderers.Count; i++)
			{
				if (renderers[i] == null)
				{
					continue;
				}

				// Only slot 0 gets these end values; the overlays were already stripped above.
				renderers[i].materials[0].SetFloat("_Burn", 2.9f);
				renderers[i].materials[0].SetFloat("_Range", 1f);
			}

			ShaderManagerComponent smc = gameObject.GetComponent<ShaderManagerComponent>();
			if (smc != null)
			{
				smc.enabled = true;
			}
		}

		IEnumerator Select(GameObject currentGameObject, string materialName)
		{
			ShaderManagerComponent shaderManagerComponent = currentGameObject.GetComponent<ShaderManagerComponent>();

			if (shaderManagerComponent != null)
			{
				shaderManagerComponent.enabled = false;
			}

			List<Renderer> renderers = new List<Renderer>();
			MeshRenderer[] meshRenderers = currentGameObject.GetComponentsInChildren<MeshRenderer>(true);
			SkinnedMeshRenderer[] skinnedMeshRenderers = currentGameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);

			renderers.AddRange(meshRenderers);
			renderers.AddRange(skinnedMeshRenderers);

			// Old overlays are removed first, so repeated selections do not stack extra material
			// slots.
			ClearMaterial(renderers);

			Material yourMaterial = (Material)Resources.Load(materialName, typeof(Material));

			for (int i = 0; i < renderers.Count; i++)
			{
				var materials = renderers[i].materials;
				// The overlay goes into a new last slot, so slot 0 stays the base material that
				// _Burn and _Range are written to.
				Array.Resize<Material>(ref materials, renderers[i].materials.Length + 1);
				materials[materials.Length - 1] = yourMaterial;
				renderers[i].materials = materials;
			}

			Color color = new Color(139.0f / 255.0f, 202.0f / 255.0f, 1.0f, 0.0f);
			float deltaTime = 0.0f;

			Color currentColor = color;
			float currentBurn = 0.0f;
			float currentRange = 0.0f;

			float time1 = 1.0f;
			float time2 = 2.0f;
			float time3 = 0.5f;

			for (int i = 0; i < renderers.Count; i++)
			{
				if (renderers[i] == null)
				{
					continue;
				}

				renderers[i].materials[0].SetFloat("_Burn", 0.5f);
				renderers[i].materials[0].SetFloat("_Range", 0.0f);
			}

			currentGameObject.SetActive(true);

			// Phase one lasts 0.5 s: overlay alpha rises from 0 to 1 while the base is held at
			// _Burn 0.5 and _Range 0. Percent is taken before deltaTime grows, so the first frame
			// uses alpha 0.
			while (deltaTime <= time3)
			{
				float percent = deltaTime / time3;
				currentColor.a = Mathf.Lerp(0.0f, 1.0f, percent);

				deltaTime += Time.deltaTime;

				for (int i = 0; i < renderers.Count; i++)
				{
					if (renderers[i] == null)
					{
						continue;
					}

					// With a single material there is no overlay, and the last slot would be the
					// base material, so the color is skipped.
					if (renderers[i].materials.Length > 1)
					{
						renderers[i].materials[renderers[i].materials.Length - 1].SetColor("_ReflectColor", currentColor);
					}

					renderers[i].materials[0].SetFloat("_Burn", 0.5f);
					renderers[i].materials[0].SetFloat("_Range", 0.0f);
				}

				yield return new WaitForEndOfFrame();
			}

			deltaTime = 0.0f;

			while (deltaTime <= time2)
			{
				// Phase two lasts 2 s. _Range reaches 1 after time1 and holds there, while _Burn
				// climbs from 0.5 to 1.9 and alpha falls from 1 to 0 over the whole phase. At 1 s
				// this gives _Range 1, _Burn 1.2 and alpha 0.5.
				currentRange = Mathf.Clamp01(Mathf.Lerp(0.0f, 1.0f, deltaTime / time1));
				currentBurn = Mathf.Clamp(Mathf.Lerp(0.5f, 1.9f, deltaTime / time2), 0.0f, 1.9f);
				currentColor.a = Mathf.Clamp01(Mathf.Lerp(1.0f, 0.0f, deltaTime / time2));

				for (int i = 0; i < renderers.Count; i++)
				{
					if (renderers[i] == null)
					{
						continue;
					}

					renderers[i].materials[0].SetFloat("_Burn", currentBurn);
					renderers[i].materials[0].SetFloat("_Range", currentRange);

					if (renderers[i].materials.Length > 1)
					{
						renderers[i].materials[renderers[i].materials.Length - 1].SetColor("_ReflectColor", currentColor);
					}
				}

				deltaTime += Time.deltaTime;

				yield return new WaitForEndOfFrame();
			}

			for (int i = 0; i < renderers.Count; i++)
			{
				if (renderers[i] == null)
				{
					continue;
				}

				var materials = renderers[i].materials;
				materials = Array.FindAll<Material>(materials, IsNot).ToArray();
				renderers[i].materials = materials;
			}

			if (shaderManagerComponent != null)
			{
				shaderManagerComponent.enabled = true;
			}
		}

		static bool IsNot(Material n)
		{
			return !n.name.StartsWith("hero_change") && !n.name.StartsWith("mech_change");
		}
	}
}
