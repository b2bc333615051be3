/*
 * Builds the root-motion attack sequence from XML. The steps are: get an enemy target, choose a
 * weapon, approach by waypoints, wait a random preparation delay, attack, then wait a random
 * cool-down. The timeout nodes ask for each delay when they need it, so the delay comes from
 * whichever weapon is current at that moment, including one just picked by the selection node.
 */
using System.Xml;
using SydaVio.Core;
using SydaVio.BTrees;
using SydaVio.AI.Targeting;
using SydaVio.AI.Moving;
using SydaVio.AI.Timeout;
using SydaVio.Main.AI.Moving;
using UnityEngine;
using SydaVio.Main.AI.Interacting;
using SydaVio.Components.Weapons;

namespace SydaVio.Main.AI.RootMotion
{
    /**
     * Array of BT nodes what allows to attack.
     * Attack based on attack root motion, not on move.
     * So, when animation performed - entity moves
     */
    public class AIRM_AttackSequence : BTSequence
    {
        WeaponManager weaponManager;

        public AIRM_AttackSequence(GameEntity entity) : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);
            childNodes = new BTNode[]
            {
                new AI_GetEnemyTarget(entity),
                new AI_WeaponSelection(entity),
                new AIRM_MoveToTargetWithWaypoints(entity),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout), 
                new AI_AttackTarget(entity), 
				new AI_RandomTimeout(entity, GetRandomAttackTimeout),
            };
            SetParentToChilds();
        }
        

        /// <summary>
        /// The sequence may take over only while the entity has a target. When there is none, it
        /// sleeps for 0.5 before reporting false.
        /// </summary>
        public override bool RequestInterrupt()
        {
            if(!entity.IsHaveTarget())
            {
                Sleep(.5f);
            }
            
            return entity.IsHaveTarget();
        }

        /// <summary>
        /// Float Random.Range over the current weapon's min and max keys. With neither key set, the
        /// range is 0 to 1.
        /// </summary>
        float GetRandomPrepareTimeout()
        {
            return Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1));
        }

		float GetRandomAttackTimeout()
		{
			return Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1));	
		}
    }
}
