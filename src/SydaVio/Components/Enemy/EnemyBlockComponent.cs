/*
 * While blocking is on and effects are set, gives an incoming hit a chance to break the block. The
 * chance comes from the source weapon's "penetrationPercent" array, indexed by the weapon's
 * punchIndex. A successful roll removes the listed effects through the DamageEffectProcessor.
 */
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Components.Enemy
{
    public class EnemyBlockComponent : BaseComponent
    {
        public override void Awake()
		{
            base.Awake();
			this.damageEffectProcessor = base.GetComponent<DamageEffectProcessor>();
		}

		public void PrepareReceivedDamage(DamageBlock damageBlock)
		{
            // Without an active block and a non-empty effect list there is nothing to strip.
            if (!this.block || this.effects == null || this.effects.Length == 0)
            {
                return;
            }

            Weapon weapon = damageBlock.GetSourceWeapon();
            if(weapon != null)
            {
                float[] penetrationPercents = weapon.config.GetFloatArray("penetrationPercent");
                if(penetrationPercents == null || penetrationPercents.Length == 0)
                {
                    return;
                }
                
                // Config values are scaled by 100 before the roll, so 0.25 becomes 25. punchIndex
                // must lie inside the array.
                float penetrationPercent = penetrationPercents[damageBlock.GetSourceWeapon().punchIndex] * 100.0f;

                if (penetrationPercent > 0 && MathfHelper.Chance(penetrationPercent))
                {
                    // A successful roll removes every listed effect, not just one.
                    for (int i = 0; i < this.effects.Length; i++)
                    {
                        this.damageEffectProcessor.RemoveEffect(this.effects[i]);
                    }
                }
            }
		}

		public void SetBlock(bool block)
		{
			this.block = block;
		}

		public void SetEffects(string[] effects)
		{
			this.effects = effects;
		}

		private bool block;
        private string[] effects;
        private DamageEffectProcessor damageEffectProcessor;
    }
}
