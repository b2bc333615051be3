/*
 * Scales weapon range for the object carrying the effect processor. Start registers a multiplier
 * of 1 + value/100 with WeaponModifierService, keyed by that object and the effect name, and Stop
 * removes it with the same key.
 */
using SydaVio.DamageSystem.Components;
using UnityEngine;
using SydaVio.Main.Services;

namespace SydaVio.DamageSystem.Effects
{

    public class EffectChangeRange : DamageEffect
    {
        GameObject source;
        public EffectChangeRange(string name)
            : base(name)
        {
            unique = false;
        }


            public override void Start(DamageEffectProcessor effectProcessor)
        {
            // Kept so Stop removes the affector from the same object it was added to.
            source = effectProcessor.gameObject;
            Core.GameController.Service<WeaponModifierService>().AddRangeAffector(source, name, 1 + GetFloat("value") / 100);
            base.Start(effectProcessor);
        }

        public override void Stop()
        {
            Core.GameController.Service<WeaponModifierService>().RemoveRangeAffector(source, name);
            base.Stop();
        }
    }
}
