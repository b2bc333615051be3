/*
 * A behaviour-tree sequence for a scorpion-type entity's attack, built in SetXML from config. It
 * checks the reload and the distance to the priority enemy, targets that enemy and selects the
 * configured weapon. Then it moves along waypoints, waits a random prepare time, runs the scorpion
 * attack node, waits again and starts a random reload. All three random durations come from the
 * current weapon's config. Interrupts are requested under the same distance and reload conditions.
 */
using System;
using SydaVio.AI.Moving;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Helpers;
using UnityEngine;
using SydaVio;

namespace SydaVio.AI.RobotScorpion
{
    public class AI_ScorpionAttackSequence : BTSequence
    {
        private WeaponManager weaponManager;
        
        public AI_ScorpionAttackSequence(GameEntity entity) : base(entity, null)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
        }
        
        public override void SetXML(System.Xml.XmlNode mNode)
        {
            base.SetXML(mNode);
			
            // The two conditions come first, so nothing moves or attacks unless the reload is
            // ready and the enemy is near enough.
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, (gameEntity, node)=>CheckReload()),
                new BTConditionalNode(entity, ConditionCheck),
                new AI_GetEnemyTarget(entity),
                new AI_SelectWeapon(entity, GetConfigString("weapon")),
                new AI_MoveToTargetWithWaypoints(entity),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),
                new AI_ScorpionAttackNode(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout),
                new AI_StartReload(entity, GetRandomReloadTimeout),
            };

            SetParentToChilds();
        }

        /// <summary>
        /// Fails when there is no priority enemy. The distance check is strict: with "distance" set
        /// to 5, an enemy at 4.9 passes and one at 5 fails.
        /// </summary>
        private bool ConditionCheck(GameEntity tmpEntity, BTNode node)
        {
            GameEntity other = entity.GetPriorityEnemy();
            if(!other)
                return false;
			
            var distance = tmpEntity.GetEffectiveDistance(other.gameObject);
            return distance < GetConfigFloat("distance");
        }

        /// <summary>
        /// Both timeouts read the weapon selected earlier in the sequence, and their maximums
        /// default to 1.
        /// </summary>
        private float GetRandomPrepareTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout"), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));		
        }
        
        private float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout"), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));		
        }

        public override bool RequestInterrupt()
        {
            return ConditionCheck(entity, this) && CheckReload();
        }

        /// <summary>
        /// The reload duration is drawn between minReloadTimeout and maxReloadTimeout, with a
        /// default maximum of 1.
        /// </summary>
        private float GetRandomReloadTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minReloadTimeout"),
                weaponManager.GetCurrent().config.GetFloat("maxReloadTimeout", 1f));
        }
    }
}
