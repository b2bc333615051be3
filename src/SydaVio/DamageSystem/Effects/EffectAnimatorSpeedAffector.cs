/*
 * Applies percentage changes to animation speed on the entity that owns the effect. Start reads
 * paired tag and value lists from config. It registers one multiplier per tag with the entity's
 * AnimationSpeedModifierComponent, keyed by this effect's name. Stop removes the same tag and name
 * pairs.
 */
using SydaVio.DamageSystem.Components;
using UnityEngine;
namespace SydaVio.DamageSystem.Effects
{
    public class EffectAnimatorSpeedAffector : DamageEffect
    {
        SydaVio.Components.AnimationSpeedModifierComponent animationSpeedModifier;
        string[] tags;
        float[] values;

        public EffectAnimatorSpeedAffector(string name)
            : base(name)
        {
            unique = false;
        }
        public override void Start(DamageEffectProcessor effectProcessor)
        {
            animationSpeedModifier = effectProcessor.Entity.GetComponent<SydaVio.Components.AnimationSpeedModifierComponent>();
            tags = GetStringArray("tag");
            values = GetFloatArray("value");

            for (int i = 0; i < tags.Length; i++)
            {
                // The percent becomes a multiplier: value 20 gives 1.2 and -50 gives 0.5. The
                // values list needs at least as many entries as tags, since both are read by the
                // same index.
                animationSpeedModifier.AddSpeedAffector(tags[i], name, 1 + values[i] / 100);
            }

            base.Start(effectProcessor);
        }

        public override void Stop()
        {
            for (int i = 0; i < tags.Length; i++)
            {
                animationSpeedModifier.RemoveSpeedAffector(tags[i], name);
            }

            base.Stop();
        }
    }
}
