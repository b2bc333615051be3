/*
 * Shrinks every player slot except the first to half size, slows it with a speed affector, and
 * scales outgoing damage by damage_multiplier, 0.4 by default. Stop reverts scale and speed for
 * the same slots.
 */
using UnityEngine;
using SydaVio.Main.Services;
using SydaVio.Extensions;
using SydaVio.Components.Character;
using SydaVio.Entities.Player;
using SydaVio.Core;
using SydaVio.Entities.Camera;

namespace SydaVio.DamageSystem.Effects
{
	public class Q008_SmallMechAndDecreasedDamage : DamageEffect
	{
		public Q008_SmallMechAndDecreasedDamage(string name) : base(name)
		{
			workInBackground = true;
		}

		public override void Start(Components.DamageEffectProcessor effectProcessor)
		{
			base.Start(effectProcessor);
			CharacterEntity[] ents = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetAllSlots();
			for (int i = 1; i < ents.Length; i++ )
			{
				if (ents[i] != null)
				{
					ents[i].transform.localScale = Vector3.one * 0.5f;
					// The affector is keyed by this effect's name, which Stop uses to remove it
					// again.
					ents[i].GetComponent<Mover>().AddSpeedAffector(name, GetFloat("speed_multiplier", 0.6f));
				}
			}
		}

		public override void Stop()
		{
			base.Stop();
			CharacterEntity[] ents = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetAllSlots();
			for (int i = 1; i < ents.Length; i++)
			{
				if (ents[i] != null)
				{
					// Resets to unit scale, not to whatever scale the slot had before Start.
					ents[i].transform.localScale = Vector3.one;
					ents[i].GetComponent<Mover>().RemoveSpeedAffector(name);
				}
			}
		}

		public override bool Update()
		{
			return base.Update();
		}

		public override void PassSend(Damage damage)
		{
			base.PassSend(damage);
			damage.damageValue *= GetFloat("damage_multiplier", 0.4f);
		}
	}
}
