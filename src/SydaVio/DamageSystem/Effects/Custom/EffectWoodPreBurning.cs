/*
 * Puts a configured set of effects on the entity whenever it takes non-fire damage with positive
 * resistance damage. On a character, it lifts them again once the character has kept moving for a
 * full run timer. Receiving such damage again re-adds the effects and resets the timer to
 * runTimerMax, and Stop removes them.
 */
using SydaVio.Components;
using SydaVio.Components.ControlSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Player;
using UnityEngine;

namespace SydaVio.DamageSystem.Effects.Custom
{
    public class EffectWoodPreBurning : DamageEffect
    {
        protected string[] effects;

        /// <summary>
        /// Counts down only while positive; zero or below means no clearing is pending.
        /// </summary>
        protected float runTimer = 0;

        protected float runTimerMax = 2f;

        public EffectWoodPreBurning(string name) : base(name)
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("damageeffects", name);

            effects = section.GetStringArray("effect");
        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);
        }

        public override void PassReceive(Damage damage)
        {
            base.PassReceive(damage);

            if (damage.GetResistanceDamage() > 0 && damage.damageType != "fire")
            {
                ApplyEffects();
            }
        }

        public void ClearEffects()
        {
            foreach (string effect in effects)
            {
                effectProcessor.RemoveEffect(effect);
            }
        }

        public override void Stop()
        {
            base.Stop();
            ClearEffects();
        }

        public override bool Update()
        {
            if (runTimer > 0 && effectProcessor.Entity is CharacterEntity)
            {
                PlayerController pc = effectProcessor.Entity.GetComponent<PlayerController>();

                // Example: with runTimerMax 2, moving for 1.5 s and then stopping resets the timer
                // to 2, so clearing needs 2 uninterrupted seconds of movement. Once the timer
                // drops below zero the effects are removed, and the countdown halts until
                // ApplyEffects runs again.
                if (pc.IsMoving())
                {
                    runTimer -= Time.deltaTime;

                    if (runTimer < 0)
                    {
                        ClearEffects();
                    }
                }
                else
                    runTimer = runTimerMax;
            }

            return base.Update();
        }

        public void ApplyEffects()
        {
            foreach (string effect in effects)
            {
                effectProcessor.AddEffect(effect);
            }

            runTimer = runTimerMax;
        }
    }
}
