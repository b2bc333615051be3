/*
 * Registers a speed multiplier on the entity's Mover under the effect's name for the effect's
 * lifetime and removes it on Stop; entities without a Mover are skipped.
 */
using SydaVio.Components;
using SydaVio.Components.Character;
using SydaVio.DamageSystem.Components;
using UnityEngine;

namespace SydaVio.DamageSystem.Effects
{
    public class EffectSpeedAffector : DamageEffect
	{
		public EffectSpeedAffector(string name) : base(name)
		{ 
			unique = false;
		}

		public override void Start(DamageEffectProcessor effectProcessor)
		{
			base.Start(effectProcessor);

			Mover mover = effectProcessor.Entity.GetComponent<Mover>();

			if (mover != null)
			{
				// value is a percentage: 20 gives 1.2 and -30 gives 0.7.
				mover.AddSpeedAffector(name, 1f + GetFloat("value") / 100f);
			}
		}

		public override void Stop()
		{
			base.Stop();

			Mover mover = effectProcessor.Entity.GetComponent<Mover>();

			if (mover != null)
			{
				mover.RemoveSpeedAffector(name);
			}
		}
	}
}
