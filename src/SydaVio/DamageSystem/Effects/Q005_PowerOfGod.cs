/*
 * Raises the level of an enemy target by six once, when the effect starts; other entities are
 * untouched, and Update does nothing but return true.
 */
using UnityEngine;
using SydaVio.Main.Services;
using SydaVio.Extensions;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Enemies;

namespace SydaVio.DamageSystem.Effects
{
	public class Q005_PowerOfGod : DamageEffect
	{
		public Q005_PowerOfGod(string name) : base(name)
		{
		}

		public override void Start(DamageEffectProcessor effectProcessor)
		{
			base.Start(effectProcessor);

			if (effectProcessor.Entity is EnemyEntity)
			{
				(effectProcessor.Entity as EnemyEntity).IncreaseLevel(6);
			}
		}

		public override bool Update()
		{
			return true;
		}
	}
}
