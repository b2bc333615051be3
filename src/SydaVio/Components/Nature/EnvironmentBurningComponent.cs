/*
 * Darkens an object's materials when it takes fire damage. Awake caches every child renderer,
 * inactive ones included; each fire entry in a damage block then moves the _TintColor of every
 * material that has it 30% toward black, so two fire entries leave 0.7 × 0.7 = 49% of the original
 * RGB.
 */
using SydaVio.DamageSystem;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Components.Nature
{

    public class EnvironmentBurningComponent : BaseComponent
    {

        public Renderer[] renderers;
        public override void Awake()
        {
            base.Awake();
            renderers = GetComponentsInChildren<Renderer>(true);

        }


        public void OnDamageReceive(DamageBlock block)
        {
            for (int i = 0; i < block.GetDamageCount(); i++)
            {
                var damage = block.GetDamage(i);
                if (damage.damageType == "fire")
                {
                    for (int j = 0; j < renderers.Length; j++)
                    {
                        Material mat = renderers[j].material;
                        if (mat.HasProperty("_TintColor"))
                        {
                            Color c = mat.GetColor("_TintColor");
                            c = Color.Lerp(c, Color.black, 0.3f);
                            mat.SetColor("_TintColor", c);
                        }
                    }
                }
            }
        }

    }
}
