/*
 * Builds the boss's fast combo as a fixed chain. The steps are: pick an enemy target, switch to
 * the named weapon, apply a reload with fastAttackTimeout (default 10), play Angry, wait a random
 * prepare time, run AI_GnarkBossFastAttackNode, then wait a random cool-down. Both random waits
 * read whichever weapon is current when they are called, so they depend on AI_SelectWeapon having
 * run earlier in the chain.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Extensions;
using SydaVio.AI.Timeout;
using SydaVio.Main.AI.Custom.GnarkBoss.General;
using SydaVio.AI.Targeting;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossFastAttackSequnce : BTSequence
    {
        private WeaponManager weaponManager;

        public AI_GnarkBossFastAttackSequnce(GameEntity entity, string weapon)
            : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
            childNodes = new BTNode[]
            {
                new AI_GetEnemyTarget(entity),
                new AI_SelectWeapon(entity, weapon),
                new AI_Reload(entity, entity.config.GetFloat("fastAttackTimeout", 10f)),
                new AI_ShowAnimation(entity, "Angry"),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),
                new AI_GnarkBossFastAttackNode(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout)
            };

            SetParentToChilds();
        }

        /// <summary>
        /// Example: minAttackPrepareTimeout 0.5 and maxAttackPrepareTimeout 1.5 give a wait
        /// anywhere in that range. With both keys absent, the wait is 0.
        /// </summary>
        float GetRandomPrepareTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 0f));
        }

        float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 0f));
        }
    }
}
