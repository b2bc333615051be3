/*
 * Runs the excavator's phase change as a sequence built from XML. The children are a gate on
 * range, health and a "first" flag, then target acquisition, weapon selection, a random prepare
 * wait, the phase-change node and a random wait afterwards. The gate opens only while a priority
 * enemy is within "maxRadius" and health is below "healthPercent" of maximum. The sequence reports
 * itself as not interruptible, and Stop removes the stun effect whenever it ends.
 */
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Main.AI.Custom.Excovator;
using SydaVio.Main.Services;
using System;
using System.Xml;
using UnityEngine;

namespace SydaVio.AI.Custom.Excovator
{
    public class AI_ExcavatorChangePhaseActionSequence : BTSequence
    {
        /// <summary>
        /// Менеджер оружия.
        /// </summary>
        private WeaponManager weaponManager;

        public AI_ExcavatorChangePhaseActionSequence(GameEntity entity) : base(entity, null)
        {
            this.weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void SetXML(XmlNode mNode)
        {
            base.SetXML(mNode);

            this.childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, ConditionCheck), // Делаем проверку состояния.

                new AI_GetEnemyTarget(entity), // Получаем ближайшего врага цель.

                new AI_SelectWeapon(entity, GetConfigString("weapon", null)), // Выбираем оружие.

                new AI_RandomTimeout(entity, GetRandomPrepareTimeout), // Таймоут на подготовку к атаке.

                new AI_ExcavatorChangePhaseActionNode(entity), // Меняем фазу.

                new AI_RandomTimeout(entity, GetRandomAttackTimeout) // Таймоут после смены фазы.
            };

            this.SetParentToChilds();
        }

        private bool ConditionCheck(GameEntity tmpEntity, BTNode node)
        {
            GameEntity enemy = entity.GetPriorityEnemy();
            if (enemy == null)
            {
                return false;
            }
            bool first = false;
            // A missing "first" entry counts as true, so the gate can open before anything has
            // stored the flag; a stored false keeps it shut.
            if (this.storage.ContainsKey("first"))
            {
                first = (bool)this.storage["first"];
            }
            else
            {
                first = true;
            }
            float distToTarget = tmpEntity.GetSimpleDistance(enemy.gameObject);
            // All three must hold: simple distance at most "maxRadius" (inclusive), health
            // strictly below the given percentage of maximum, and the first flag. With MaxAmount
            // 1000 and healthPercent 50, health must be under 500; a missing healthPercent gives a
            // threshold of 0, which non-negative health never falls below.
            return distToTarget <= GetConfigFloat("maxRadius", 0) && entity.cachedHealthComponent.Amount < entity.cachedHealthComponent.MaxAmount * (GetConfigFloat("healthPercent", 0) / 100)
                && first;
        }

        private float GetRandomPrepareTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0),
                                            weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1));
        }

        /// <summary>
        /// Returns false, so callers consulting CanInterrupt will not cut the phase change short.
        /// </summary>
        public override bool CanInterrupt()
        {
            return false;
        }

        private float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0),
                                            weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1));
        }

        #region AI interrupt point

        /// <see cref="BTNode.RequestInterrupt"/>
        public override bool RequestInterrupt()
        {
            // There is no CheckReload child in this sequence, yet taking over through this point
            // still requires CheckReload to pass.
            if (ConditionCheck(entity, this) && CheckReload())
            {
                // Прерываем основную задачу
                return true;
            }
            return false;
        }

        #endregion
        public override void Stop()
        {
            base.Stop();
            // Runs after the base stop logic and removes FX_ExcavatorStun from the entity's
            // fxBank, so the stun effect does not stay attached once the sequence stops.
            GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), new string[] { "FX_ExcavatorStun" });
        }
    }

}
