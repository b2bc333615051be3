/*
 * Chains the mech's attack: a priority-enemy check, taking the enemy target, moving into weapon
 * range, a random wind-up, the attack, then a random cool-down. The same priority-enemy test backs
 * both the conditional child, through Check, and RequestInterrupt.
 */
using System;
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.AI.Timeout;
using SydaVio.Components.Weapons;

namespace SydaVio.Main.AI.Custom.Mech
{
    public class AI_MechAttackSequence : BTSequence
    {
        private WeaponManager weaponManager;

        public AI_MechAttackSequence(GameEntity entity)
            : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, Check),
                new AI_GetMechEnemyTarget(entity),
                new AI_MechMove(entity),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),
                new AI_MechAttack(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout)
            };

            SetParentToChilds();
        }

        private bool Check(global::BaseEntity entity, BTNode node)
        {
            return RequestInterrupt();
        }

        public override bool RequestInterrupt()
        {
            return entity.GetPriorityEnemy() != null;
        }

        float GetRandomPrepareTimeout()
        {
            // Both waits default to a 0 to 1 second range when the weapon config lacks the keys.
            // For example, min 0.2 and max 0.8 give any value between them.
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
        }

        float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
        }
    }
}
