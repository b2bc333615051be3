/*
 * Drives the Iglocin melee attack as a sequence. It gets a target, requires the priority enemy to
 * be closer than the configured "distance", equips the configured weapon, and then runs a random
 * wind-up wait, the attack node and a random cool-down wait. The wait lengths come from min/max
 * keys on whichever weapon is current when they are drawn. The same range test backs
 * RequestInterrupt.
 */
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Main.AI.Custom.Iglocin;
using System.Xml;
using UnityEngine;
using SydaVio.Components.Weapons;

namespace SydaVio.AI.Custom.Iglocin
{
	public class AI_IglocinSimpleAttackSequence : BTSequence
	{
		private WeaponManager weaponManager;
	
		public AI_IglocinSimpleAttackSequence(GameEntity entity) : base(entity, null)
		{
			weaponManager = entity.GetComponent<WeaponManager>();
		}
		
		public override void SetXML(XmlNode node)
		{
			base.SetXML(node);

			childNodes = new BTNode[] {
			    new Targeting.AI_GetEnemyTarget(entity),
                new BTConditionalNode(entity, ConditionCheck),
			    new AI_SelectWeapon(entity, GetConfigString("weapon")),
			    new AI_RandomTimeout(entity, GetRandomPrepareTimeout),
			    new AI_IglocinSimpleAttackNode(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout)
			};
			SetParentToChilds();
		}
		
        /// <summary>
        /// The first parameter is the entity that is measured, but the target always comes from
        /// this sequence's own entity.
        /// </summary>
        private bool ConditionCheck(GameEntity tmpEntity, BTNode node)
        {
            GameEntity target = entity.GetPriorityEnemy();
            if (target == null)
            {
                return false;
            }
            float dist = tmpEntity.GetEffectiveDistance(target.gameObject);
            return dist < GetConfigFloat("distance");
        }

		private float GetRandomPrepareTimeout()
		{
			// The bounds default to 0 and 1 when the weapon config lacks the keys, so the wait
			// falls in [0, 1] seconds.
			return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
		}
	
		private float GetRandomAttackTimeout()
		{
			return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
		}

        public override bool RequestInterrupt()
        {
            return ConditionCheck(entity, this);
        }
    }
}
