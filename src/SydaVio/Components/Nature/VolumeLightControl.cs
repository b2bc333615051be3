/*
 * Fades the colour of a configured child volume-light mesh toward an "on" or "off" colour read
 * from config. Each call starts a two-second coroutine that blends the material's _Color from its
 * current value.
 */
using System.Collections;
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Component for volume light control
    /// </summary>
    public class VolumeLightControl : BaseComponent
    {
        /// <summary>
        /// Start lighting
        /// </summary>
		public void StartLighting()
		{
		    // The child is found by the name given in volumeLightGameObject; if it is missing,
		    // nothing happens.
		    var transform = Entity.cachedTransform.Find(Entity.config.GetString("volumeLightGameObject"));
			if (transform != null)
			{
				Color color;
				ColorUtility.TryParseHtmlString(Entity.config.GetString("volumeLightNormal", "#FFFB89EB"), out color);
				// The coroutine is started on GameController rather than on this component.
				GameController.instance.StartCoroutine(Process(transform.gameObject, color));
			}
		}

        /// <summary>
        /// Stop lighting
        /// </summary>
		public void StopLighting()
		{
            var transform = Entity.cachedTransform.Find(Entity.config.GetString("volumeLightGameObject"));
            if (transform != null)
			{
				Color color;
				ColorUtility.TryParseHtmlString(Entity.config.GetString("volumeLightOff", "#FFFB8900"), out color);
                GameController.instance.StartCoroutine(Process(transform.gameObject, color));
			}
		}

        /// <summary>
        /// Processing lighting
        /// </summary>
        private IEnumerator Process(GameObject volumeLight, Color targetColor)
        {
            var meshRenderer = volumeLight.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                var time = 2.0f;
                var beginColor = meshRenderer.material.GetColor("_Color");
                while (time > 0)
                {
                    // percent grows from 0 toward 1 over 2 seconds: with 1.5 seconds left it is
                    // 0.25.
                    var percent = 1.0f - (time/2.0f);
                    meshRenderer.material.SetColor("_Color", Color.Lerp(beginColor, targetColor, percent));
                    time -= Time.deltaTime;
                    // One step per frame, each shortening the remaining time by that frame's
                    // deltaTime.
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }
}
