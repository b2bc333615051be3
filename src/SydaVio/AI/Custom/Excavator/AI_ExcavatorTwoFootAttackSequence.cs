/*
 * Assembles the two-foot close attack as a fixed list of children when the XML is applied: a
 * reload check, target acquisition, a range check, weapon selection, a random prepare wait, the
 * attack node, a random post-attack wait and a reload start. The random waits read their bounds
 * from the current weapon's config at the moment they are drawn. RequestInterrupt reuses the range
 * and reload checks so this attack can take over when an enemy comes close.
 */
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Entities;
using SydaVio.Helpers;
using System;
using System.Xml;
using UnityEngine;

namespace SydaVio.AI.Custom.Excavator
{
    /// <summary>
    /// Последовательность задач, выполняемая врагами для атаки.
    /// </summary>
    public class AI_ExcavatorTwoFootAttackSequence : BTSequence
    {
        #region Fields

        /// <summary>
        /// Менеджер оружия.
        /// </summary>
        private WeaponManager weaponManager;

        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор.
        /// </summary>
        public AI_ExcavatorTwoFootAttackSequence(GameEntity entity) : base(entity, null)
        {
            this.weaponManager = entity.GetComponent<WeaponManager>();
        }

        #endregion

        #region Methods

        /// <see cref="BTNode.SetXML"/>
        public override void SetXML(XmlNode nNode)
        {
            base.SetXML(nNode);

            // The child list replaces whatever base.SetXML built, and its order is the run order.
            // The attack node reads "target" from this sequence's storage, so it sits after target
            // acquisition.
            this.childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, (gameEntity, node) => CheckReload()), // Делаем проверку перезарядки.

                new AI_GetEnemyTarget(entity), // Получаем ближайшего врага цель.

                new BTConditionalNode(entity, ConditionCheck), // Делаем проверку состояния.

                new AI_SelectWeapon(entity, GetConfigString("weapon", null)), // Выбираем оружие.

                new AI_RandomTimeout(entity, GetRandomPrepareTimeout), // Таймоут на подготовку к атаке.

                new AI_ExcavatorTwoFootAttackNode(entity), // Атакуем.

                new AI_RandomTimeout(entity, GetRandomAttackTimeout), // Таймоут после атаки.

                new AI_StartReload(entity, GetRandomReloadTimeout) // Перезаряжаемся.
            };

            // Run after the list is built, because SetXML creates new child objects each time it
            // is called.
            SetParentToChilds();
        }

        private float GetRandomReloadTimeout()
        {
            // Uniform float between the current weapon's min and max reload keys, falling back to
            // 0 and 1 when the keys are absent.
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minReloadTimeout", 0),
                                            weaponManager.GetCurrent().config.GetFloat("maxReloadTimeout", 1));
        }

        /// <summary>
        /// Passes only while a priority enemy exists and the effective distance from tmpEntity to
        /// it is strictly below this sequence's "distance" setting. With a distance of 4, a value
        /// of 3.5 passes and 4 does not.
        /// </summary>
        private bool ConditionCheck(GameEntity tmpEntity, BTNode node)
        {
            GameEntity enemy = entity.GetPriorityEnemy();
            if (enemy == null)
            {
                return false;
            }

            float distToTarget = tmpEntity.GetEffectiveDistance(enemy.gameObject);
            return distToTarget < GetConfigFloat("distance", 0);
        }

        private float GetRandomPrepareTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackPrepareTimeout", 0),
                                            weaponManager.GetCurrent().config.GetFloat("maxAttackPrepareTimeout", 1));
        }

        private float GetRandomAttackTimeout()
        {
            return UnityEngine.Random.Range(weaponManager.GetCurrent().config.GetFloat("minAttackTimeout", 0),
                                            weaponManager.GetCurrent().config.GetFloat("maxAttackTimeout", 1));
        }

        #endregion

        #region AI interrupt point

        /// <see cref="BTNode.RequestInterrupt"/>
        public override bool RequestInterrupt()
        {
            // Takes control only when an enemy is in close range and CheckReload passes, the same
            // conditions the first and third children test.
            if (ConditionCheck(entity, this) && CheckReload())
            {
                // Прерываем основную задачу
                return true;
            }
            return false;
        }

        #endregion
    }
}
