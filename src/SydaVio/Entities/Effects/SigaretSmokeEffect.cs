/*
 * Fades the tint alpha of the first LineRenderer's material in on StartFX and out on Stop, using
 * coroutines run on the GameController. Awake gives that renderer its own copy of the material, so
 * the fade does not alter other users of the shared material.
 */
using System.Collections;
using SydaVio.Core;
using SydaVio.Main.Interfaces;
using SydaVio.DamageSystem;
using UnityEngine;

namespace SydaVio.Entities.Effects
{
    public class SigaretSmokeEffect : BaseEntity, IFxable
    {
        private Material lineRendereMaterial;
        private LineRenderer[] lineRenderers;
        private bool flag;
        public override void Awake()
        {
            flag = false;
            lineRenderers = GetComponents<LineRenderer>();
            lineRendereMaterial = new Material(lineRenderers[0].sharedMaterial);
            lineRenderers[0].sharedMaterial = lineRendereMaterial;
        }
        public void StartFX(GameEntity parrent)
        {
            flag = true;
            GameController.instance.StartCoroutine(Starting());
        }
		public void Stop()
		{
            flag = false;
            GameController.instance.StartCoroutine(Ending());
		}

        IEnumerator Starting()
        {
            yield return new WaitForSeconds(1f);
            float bound = 0;
            Color color = lineRenderers[0].sharedMaterial.GetColor("_TintColor");
            // Trace: bound values 0, 0.1, 0.2 and 0.3 pass the check against about 0.392, so four
            // steps end at alpha 0.4, about 1.4 seconds after StartFX.
            while (bound <= 100 / 255f) {
                bound += 0.1f;
                yield return new WaitForSeconds(0.1f);
                color.a = bound;
                lineRenderers[0].sharedMaterial.SetColor("_TintColor", color);
            }
        }

		IEnumerator Ending()
        {
            Color color = lineRenderers[0].sharedMaterial.GetColor("_TintColor");
			float bound = color.a;
            // Steps down by 0.2 until bound falls below zero, so the last alpha written is
            // negative.
            while (bound >= 0)
            {
                bound -= 0.2f;
                yield return new WaitForSeconds(0.1f);
                color.a = bound;
                lineRenderers[0].sharedMaterial.SetColor("_TintColor", color);
            }
        }
    }
}
