/*
 * Fades a shield material in and out on mesh and skinned mesh renderers under an entity. Show
 * appends the material loaded from Resources and ramps the "_ReflectColor" alpha from 0 to 1 over
 * about a second. Hide ramps it from 1 to 0, then strips materials whose names start with the
 * configured name. VisualizeAndHideEffect does both on any GameObject with a 2 second hold.
 * Coroutines run on GameController.instance, so they are tied to it rather than to this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Core;
using UnityEngine;
namespace SydaVio.Components.Enemy
{
    public class SummonVisualizeComponent : BaseComponent
    {
        public void Show()
		{
			// "CastleBoss_shield" is the default both for the material loaded here and for the
			// prefix stripped in IsNot.
			GameController.instance.StartCoroutine(this.VisualizeEffect(this.Entity.config.GetString("summonShaderEffect", "CastleBoss_shield")));
		}

		public void Hide()
		{
			GameController.instance.StartCoroutine(this.HideEffect());
		}

		/// <summary>
		/// Filter predicate that keeps materials whose names don't start with the configured name.
		/// StartsWith still matches instanced materials, whose names carry an added " (Instance)"
		/// suffix.
		/// </summary>
		public bool IsNot(Material n) {
			return !n.name.StartsWith(this.Entity.config.GetString("summonShaderEffect", "CastleBoss_shield"));
		}

		private IEnumerator HideEffect()
		{
			List<Renderer> renderers = new List<Renderer>();
			List<GameObject> gameObjects = new List<GameObject>();
			// Passing true also gathers inactive children.
			Transform[] transforms = this.Entity.cachedTransform.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
			{
				gameObjects.Add(transforms[i].gameObject);
			}

			for (int i = 0; i < gameObjects.Count; i++)
			{
				// A MeshRenderer takes precedence, and SkinnedMeshRenderer is only checked when
				// none is found. Objects with other renderer types are skipped.
				Renderer renderer3 = gameObjects[i].GetComponent<MeshRenderer>();
				if (renderer3 != null)
				{
					renderers.Add(renderer3);
				}
				else
				{
					renderer3 = gameObjects[i].GetComponent<SkinnedMeshRenderer>();
					if (renderer3 != null)
					{
						renderers.Add(renderer3);
					}
				}
			}
            
			float deltaTime = 0f;
			// Starting at alpha 1 matches the value the fade-in ends on.
			Color currentColor = new Color(1f, 0.545098066f, 0.545098066f, 1f);
			float time = 1f;
			// The loop runs while elapsed time is at most 1 s, and alpha falls linearly, for
			// example 0.5 at 0.5 s. Alpha is computed before deltaTime is added, so the last value
			// set can stay slightly above 0.
			while(deltaTime <= time)
			{
				float percent = deltaTime / time;
				currentColor.a = Mathf.Lerp(1f, 0f, percent);
				deltaTime += Time.deltaTime;

				for (int i = 0; i < renderers.Count; i++)
				{
					// Only renderers with more than one material are tinted, always in the last
					// slot, where Show put the shield.
					if (renderers[i].materials.Length > 1)
					{
						renderers[i].materials[renderers[i].materials.Length - 1].SetColor("_ReflectColor", currentColor);
					}    
				}

				yield return new WaitForEndOfFrame();
			}

			for (int i = 0; i < renderers.Count; i++)
			{
				Material[] materials = renderers[i].materials;
				// Removes every slot whose material name matches the prefix, then reassigns the
				// array so the renderer takes the change.
				materials = Enumerable.ToArray<Material>(Array.FindAll<Material>(materials, this.IsNot));
				renderers[i].materials = materials;
			}		
		}

		private IEnumerator VisualizeEffect(string materialName)
		{
			List<Renderer> renderers = new List<Renderer>();
			List<GameObject> gameObjects = new List<GameObject>();
			Transform[] transforms = this.Entity.cachedTransform.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
			{
				gameObjects.Add(transforms[i].gameObject);
			}

			for (int i = 0; i < gameObjects.Count; i++)
			{
				Renderer renderer3 = gameObjects[i].GetComponent<MeshRenderer>();
				if (renderer3 != null)
				{
					renderers.Add(renderer3);
				}
				else
				{
					renderer3 = gameObjects[i].GetComponent<SkinnedMeshRenderer>();
					if (renderer3 != null)
					{
						renderers.Add(renderer3);
					}
				}
			}

			// The name is a path relative to a Resources folder.
			Material yourMaterial = (Material)Resources.Load(materialName, typeof(Material));
			for (int i = 0; i < renderers.Count; i++)
			{
				Material[] materials = renderers[i].materials;
				// The array is grown by one, the shield goes into the new last slot, and the array
				// is assigned back. Renderer.materials returns a copy, so editing it alone changes
				// nothing.
				Array.Resize<Material>(ref materials, renderers[i].materials.Length + 1);
				materials[materials.Length - 1] = yourMaterial;
				renderers[i].materials = materials;
			}
            
			float deltaTime = 0f;
			Color currentColor = new Color(1f, 0.545098066f, 0.545098066f, 0f);
			float time = 1f;
			while(deltaTime <= time)
			{
				float percent = deltaTime / time;
				currentColor.a = Mathf.Lerp(0f, 1f, percent);
				deltaTime += Time.deltaTime;

				for (int i = 0; i < renderers.Count; i++)
				{
					if (renderers[i].materials.Length > 1)
					{
						renderers[i].materials[renderers[i].materials.Length - 1].SetColor("_ReflectColor", currentColor);
					}    
				}

				yield return new WaitForEndOfFrame();
			}

			yield break;
		}

		/// <summary>
		/// Static form for any GameObject: fade in over 1 s, hold 2 s, fade out over 1 s, then
		/// strip the material.
		/// </summary>
		public static IEnumerator VisualizeAndHideEffect(string materialName, GameObject gameObject)
		{
			
			List<Renderer> renderers = new List<Renderer>();
			List<GameObject> gameObjects = new List<GameObject>();
			Transform[] transforms = gameObject.transform.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
			{
				gameObjects.Add(transforms[i].gameObject);
			}

			for (int i = 0; i < gameObjects.Count; i++)
			{
				Renderer renderer3 = gameObjects[i].GetComponent<MeshRenderer>();
				if (renderer3 != null)
				{
					renderers.Add(renderer3);
				}
				else
				{
					renderer3 = gameObjects[i].GetComponent<SkinnedMeshRenderer>();
					if (renderer3 != null)
					{
						renderers.Add(renderer3);
					}
				}
			}

			Material yourMaterial = (Material)Resources.Load(materialName, typeof(Material));
			for (int i = 0; i < renderers.Count; i++)
			{
				Material[] materials = renderers[i].materials;
				Array.Resize<Material>(ref materials, renderers[i].materials.Length + 1);
				materials[materials.Length - 1] = yourMaterial;
				renderers[i].materials = materials;
			}
            
			float deltaTime = 0f;
			Color currentColor = new Color(1f, 0.545098066f, 0.545098066f, 0f);
			float time = 1f;
			while(deltaTime <= time)
			{
				float percent = deltaTime / time;
				currentColor.a = Mathf.Lerp(0f, 1f, percent);
				deltaTime += Time.deltaTime;

				for (int i = 0; i < renderers.Count; i++)
				{
					if (renderers[i].materials.Length > 1)
					{
						renderers[i].materials[renderers[i].materials.Length - 1].SetColor("_ReflectColor", currentColor);
					}    
				}

				yield return new WaitForEndOfFrame();
			}

			// WaitForSeconds uses scaled time, so the hold stretches when the time scale is
			// lowered.
			yield return new WaitForSeconds(2);

			deltaTime = 0f;
			currentColor = new Color(1f, 0.545098066f, 0.545098066f, 1f);
			time = 1f;
			while(deltaTime <= time)
			{
				float percent = deltaTime / time;
				currentColor.a = Mathf.Lerp(1f, 0f, percent);
				deltaTime += Time.deltaTime;

				for (int i = 0; i < renderers.Count; i++)
				{
					if (renderers[i].materials.Length > 1)
					{
						renderers[i].materials[renderers[i].materials.Length - 1].SetColor("_ReflectColor", currentColor);
					}    
				}

				yield return new WaitForEndOfFrame();
			}

			for (int i = 0; i < renderers.Count; i++)
			{
				Material[] materials = renderers[i].materials;
				// Strips by the fixed prefix checked in IsNotStatic.
				materials = Enumerable.ToArray<Material>(Array.FindAll<Material>(materials, IsNotStatic));
				renderers[i].materials = materials;
			}		
		}

		public static bool IsNotStatic(Material n)
		{
			return !n.name.StartsWith("CastleBoss_shield");
		}
    }
}
