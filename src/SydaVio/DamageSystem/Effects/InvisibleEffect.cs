/*
 * Makes a character invisible while active. Start swaps matching renderer shaders to the invisible
 * shader, sets selfInvisible on the CharacterEntity and shows a blue translated floating label.
 * Stop clears the flag at once and starts a coroutine that restores the shaders two seconds later.
 */
using SydaVio.Entities.Player;
using SydaVio.UI.FloatDamage;
using UnityEngine;
using System.Collections;

namespace SydaVio.DamageSystem.Effects
{
    public class InvisibleEffect : DamageEffect
    {
        public InvisibleEffect(string name) : base(name)
        {
        }

        public override void Start(DamageSystem.Components.DamageEffectProcessor effectProcessor)
        {
            Renderer[] objectComponents = effectProcessor.GetComponentsInChildren<Renderer>();

            for (int i = 0; i < objectComponents.Length; i++)
            {
                // Reading Renderer.material gives each renderer its own material instance, so the
                // shader swap affects only this object's renderers.
                if (objectComponents[i].material.shader.name.Contains("Goliath/Hero"))
                {
                    objectComponents[i].material.shader = Shader.Find("Goliath/Invisible");
                }
            }

            base.Start(effectProcessor);
            (effectProcessor.Entity as CharacterEntity).selfInvisible = true;
            SydaVio.Core.GameController.Service<FloatDamageController>().Show(effectProcessor.Entity, effectProcessor.Entity.cachedTransform.position + effectProcessor.Entity.height * Vector3.up, Color.blue, TranslationsDataBase.GetString("_HERO_INVISIBLE", true));
        }

        public override void Stop()
        {
            Core.GameController.instance.StartCoroutine(ChangeShader());
            base.Stop();
            (effectProcessor.Entity as CharacterEntity).selfInvisible = false;
        }

        private IEnumerator ChangeShader()
        {
            // Shaders come back two seconds after Stop, while selfInvisible is already false. Only
            // renderers still on the invisible shader are switched back.
            yield return new WaitForSeconds(2f);

            Renderer[] objectComponents = effectProcessor.GetComponentsInChildren<Renderer>();

            for (int i = 0; i < objectComponents.Length; i++)
            {
                if (objectComponents[i].material.shader.name.Contains("Goliath/Invisible"))
                {
                    objectComponents[i].material.shader = Shader.Find("Goliath/Hero");
                }
            }
        }
    }
}
