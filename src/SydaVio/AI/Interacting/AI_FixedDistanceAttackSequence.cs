/*
 * A behaviour-tree sequence that attacks the enemy target with a weapon it selects. The sequence
 * finds the target, selects a weapon, waits a random prepare time, attacks and waits a random time
 * again. Both waits come from the current weapon's config. The sequence asks to interrupt whenever
 * the entity has a priority enemy.
 */
using System;
using SydaVio.AI.Moving;
using SydaVio.AI.Timeout;
using SydaVio.Components.Weapons;
using SydaVio.Main.AI.Interacting;
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.AI.Targeting;
using SydaVio.Main;

namespace SydaVio.AI.Interacting
{
    public class AI_FixedDistanceAttackSequence : BTSequence
    {
        private WeaponManager weaponManager;

        public AI_FixedDistanceAttackSequence(GameEntity entity) : base(entity, null)
        {
            weaponManager = entity.GetComponent<WeaponManager>();

            // Children are fixed in the constructor, so this sequence does not depend on XML
            // config.
            childNodes = new BTNode[]
            {
                new AI_GetEnemyTarget(entity),                               
                new AI_WeaponSelection(entity),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),
                new AI_AttackTarget(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout),
            };
            
            SetParentToChilds();
        }

        public override bool RequestInterrupt()
        {
		    return entity.GetPriorityEnemy() != null;            
        }

        private float GetRandomPrepareTimeout()
        {
            // Reads the weapon chosen by AI_WeaponSelection; the maximum defaults to 1.
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout"), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));		
        }

        private float GetRandomAttackTimeout()
        {
            // The maximum wait after the attack also defaults to 1.
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout"), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
        }
    }
}
