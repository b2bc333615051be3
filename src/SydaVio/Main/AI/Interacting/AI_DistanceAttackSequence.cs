/*
 * Builds a fixed ranged-attack behaviour. The sequence's children are listed in this order: take
 * an enemy target, pick a weapon, move to the target, wait a random preparation delay, attack,
 * then wait a random recovery delay. Both delays are drawn from ranges in the current weapon's
 * config.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.AI.Moving;
using SydaVio.AI.Timeout;
using SydaVio.Components.Weapons;

namespace SydaVio.Main.AI.Interacting
{
	public class AI_DistanceAttackSequence : BTSequence
	{
		private WeaponManager weaponManager;

		public AI_DistanceAttackSequence(GameEntity entity)
			: base(entity)
		{
			this.weaponManager = entity.GetComponent<WeaponManager>();
		}

		public override void SetXML(System.Xml.XmlNode node)
		{
			base.SetXML(node);

			// Built after base.SetXML. SetParentToChilds below links each new child to this
			// sequence.
			this.childNodes = new BTNode[]
				{
					new SydaVio.AI.Targeting.AI_GetEnemyTarget(this.entity),
					new AI_WeaponSelection (this.entity),
					new AI_MoveToTarget(this.entity, true),
					new AI_RandomTimeout(this.entity, new AI_RandomTimeout.GetTimeout(GetRandomPrepareTimeout)),
					new AI_AttackTarget(this.entity),
					new AI_RandomTimeout(this.entity, new AI_RandomTimeout.GetTimeout(GetRandomAttackTimeout)),
				};

			this.SetParentToChilds();
		}

		public override bool RequestInterrupt()
		{
			return this.entity.IsHaveTarget();
		}

		/// <summary>
		/// Возвращает случайное значение таймаута подготовки к атаке
		/// </summary>
		private float GetRandomPrepareTimeout()
		{
			
			// The range is read from whichever weapon is current at call time, not fixed at
			// construction, and defaults to 0 to 1 when the keys are missing.
			return Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0.0f), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1.0f));
		}

		/// <summary>
		/// Возвращает случайное значение таймаута атаки
		/// </summary>
		private float GetRandomAttackTimeout()
		{
			return Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0.0f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1.0f));
		}
	}
}
