/*
 * Runs an attack pattern that depends on rage. SetXML starts the entity's damage counter with
 * config values, and the sequence passes its first child only while that counter reports rage. It
 * then takes an enemy target, switches to the configured weapon, moves there via waypoints, waits
 * a random prepare time, attacks and waits a random cooldown. Both waits read the weapon that is
 * current when they run, which is the one selected earlier in the sequence.
 */
using SydaVio.AI.Moving;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Enemy;
using SydaVio.Components.Weapons;
using SydaVio.Helpers;
using System.Xml;
using UnityEngine;

namespace SydaVio.AI.Fight
{
    public class AI_FlamethrowerSequence : BTSequence
    {
        /// <summary>
        /// Used only to read timeout bounds from the current weapon's config.
        /// </summary>
        private WeaponManager weaponManager;
        private DamageCounterComponent damageCounterComponent;

        public AI_FlamethrowerSequence(GameEntity entity) : base(entity)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
            damageCounterComponent = entity.GetComponent<DamageCounterComponent>();
        }

        public override void SetXML(XmlNode node)
        {
            base.SetXML(node);

            // Started on each SetXML call; without a DamageCounterComponent this is skipped and
            // the rage conditional always fails.
            if (damageCounterComponent != null)
                damageCounterComponent.StartDamageCounter(GetConfigFloat("resetTime"), GetConfigFloat("rageTime"), GetConfigFloat("speedMod"), GetConfigInt("rageCount"));

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, (GameEntity a, BTNode b)=>
                {
                    return damageCounterComponent != null && damageCounterComponent.InRage();
                }),

                new AI_GetEnemyTarget(entity),

                new AI_SelectWeapon(entity, GetConfigString("weapon")),
                new AI_MoveToTargetWithWaypoints(entity),

                new AI_RandomTimeout(entity, GetRandomPrepareTimeout),
                new AI_AttackTarget(entity),

                new AI_RandomTimeout(entity, GetRandomAttackTimeout),
            };
            SetParentToChilds();
        }

        public override bool RequestInterrupt()
        {
            // When the interrupt would be refused, Sleep(0.5f) is called first; the same condition
            // is then evaluated again for the return value.
            if (!(entity.IsHaveTarget() && damageCounterComponent != null && damageCounterComponent.InRage()))
            {
                Sleep(0.5f);
            }

            return entity.IsHaveTarget() && damageCounterComponent != null && damageCounterComponent.InRage();
        }

        private float GetRandomPrepareTimeout()
        {
            // Bounds come from the current weapon's config, defaulting to 0 and 1 when the keys
            // are absent.
            return Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1f));
        }

        private float GetRandomAttackTimeout()
        {
            return Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0f), weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1f));
        }
    }
}
