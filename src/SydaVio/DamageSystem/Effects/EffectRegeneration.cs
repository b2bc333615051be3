/*
 * Heals its entity in periodic ticks while its health percent stays inside a configured band.
 * Start reads the period, the percent and absolute amounts, the band limits and a tick count.
 * Update counts down the period, heals, shows a green floating number and counts the ticks.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.UI.FloatDamage;
using UnityEngine;

namespace SydaVio.DamageSystem.Effects
{
    public class EffectRegeneration : DamageEffect
    {
        HealthComponent healthComponent;

        float regenerationTimeout = 0.0f;
        float regenerationPercentValue = 0.0f;
        float regenerationAbsoluteValue = 0.0f;

        float regenerationMinThreshold = 0.0f;
        float regenerationMaxThreshold = 1.0f;

        /// <summary>
        /// The default of -1 means no tick limit; a positive count ends the effect after that many
        /// heal ticks.
        /// </summary>
        int regenerationCount = -1;
        /// <summary>
        /// Starts at 0, so the first heal happens on the first Update inside the band.
        /// </summary>
        float currentTimeout = 0;
        public EffectRegeneration(string name)
            : base(name)
        {
        }


        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);

            regenerationTimeout = GetFloatSelf("regenerationTimeout", 1);
            regenerationPercentValue = GetFloatSelf("regenerationPercentValue", 0);
            regenerationAbsoluteValue = GetFloatSelf("regenerationAbsoluteValue", 0);

            regenerationMinThreshold = GetFloatSelf("regenerationMinThreshold", 0);
            regenerationMaxThreshold = GetFloatSelf("regenerationMaxThreshold", 1);


            regenerationCount = Mathf.RoundToInt(GetFloatSelf("regenerationCount", -1f));

            currentTimeout = 0;

            healthComponent = effectProcessor.Entity.GetComponent<HealthComponent>();

        }


        public override bool Update()
        {

            if (healthComponent != null)
            {
                float percent = healthComponent.GetPercentAmount();
                float total = healthComponent.MaxAmount;

                // Both limits are exclusive, so a health percent exactly at either limit is not
                // healed. Outside the band the countdown pauses.
                if (percent > regenerationMinThreshold && percent < regenerationMaxThreshold)
                {
                    currentTimeout -= Time.deltaTime;
                    if (currentTimeout <= 0)
                    {
                        currentTimeout = regenerationTimeout;

                        // Percent of max health plus a flat amount: 5 percent of 200 plus 3 heals
                        // 13.
                        float value = regenerationPercentValue / 100 * total + regenerationAbsoluteValue;
                        if (value > 0)
                        {
                            healthComponent.Increase(value);
                            GameController.Service<FloatDamageController>().Show(
                                effectProcessor.Entity,
                                effectProcessor.transform.position + effectProcessor.Entity.height * Vector3.up,
                                Color.green, string.Format("+{0}", Mathf.RoundToInt(value)));
                        }

                        // Ticks count even when the computed value is not positive. A count of 3
                        // returns true on the third tick without calling base.Update.
                        if (regenerationCount > 0)
                        {
                            regenerationCount--;

                            if (regenerationCount <= 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }


            return base.Update();
        }
    }
}
