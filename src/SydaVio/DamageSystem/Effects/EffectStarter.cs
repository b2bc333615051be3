/*
 * Waits a configured delay, 5 seconds by default, then adds another configured effect to the same
 * processor and ends in that same Update.
 */
using SydaVio.DamageSystem.Components;
using UnityEngine;

namespace SydaVio.DamageSystem.Effects
{
    public class EffectStarter : DamageEffect
    {
        float m_StartTimeout;

        public EffectStarter(string name)
            : base(name)
        {
        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);

            m_StartTimeout = ConfigDatabase.instance.GetSection("damageeffects", name).GetFloat("startTimeout", 5);
        }

        public override void Stop()
        {
            base.Stop();
        }

        public override bool Update()
        {
            m_StartTimeout -= Time.deltaTime;
            // The delay counts down by frame time. The named effect is added once, because true is
            // returned right after adding it.
            if (m_StartTimeout < 0)
            {
                effectProcessor.AddEffect(ConfigDatabase.instance.GetSection("damageeffects", name).GetString("effect"));
                return true;
            }
            return base.Update();
        }
    }
}
