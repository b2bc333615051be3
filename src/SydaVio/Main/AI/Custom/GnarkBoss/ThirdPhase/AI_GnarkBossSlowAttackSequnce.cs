/*
 * A slow attack: pick an enemy, arm the weapon that the entity config names under the given key
 * (the key itself if the entry is absent), close in, wait a random time, attack, then wait again.
 * Both waits are read from the current weapon's config, so they follow the weapon just selected.
 * Each call draws a new value.
 */
using SydaVio.AI.Moving;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Main.AI.Custom.GnarkBoss.General;

namespace SydaVio.Main.AI.Custom.GnarkBoss.ThirdPhase
{
    public class AI_GnarkBossSlowAttackSequnce : BTSequence
    {
        private readonly WeaponManager weaponManager;

        public AI_GnarkBossSlowAttackSequnce(GameEntity entity, string weapon) : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
            childNodes = new BTNode[]
            {
                new AI_GetEnemyTarget(entity),
                new AI_SelectWeapon(entity, entity.config.GetString(weapon, weapon)),
                new AI_GnarkBossMoveToTarget(entity),
                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),
                new AI_AttackTarget(entity),
                new AI_RandomTimeout(entity, GetRandomAttackTimeout)
            };

            SetParentToChilds();
        }

        private float GetRandomPrepareTimeout()
        {
            // Picks between the min and max prepare timeouts, which both default to 0 and then
            // give no wait. For example, 0.5 and 1.5 give a value between them.
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 0f));
        }

        private float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 0f));
        }
    }
}
