/*
 * Keeps an entity's health between 0 and a maximum, which is taken from a custom value if one is
 * set. Otherwise it is the mech's full health, or else the config's `hp`, scaled by level through
 * LevelService and never below 1. Changes go through SetAmount, which clamps the value and sends
 * OnHealthChanged when it moved. It sends OnHealthStateChanged when the band changed, and on death
 * it sends OnKillEntity to the source. A temporary buffer absorbs damage before health does. Save,
 * load and level changes keep the percentage, not the amount.
 */
using System;
using UnityEngine;
using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.Main.Helpers;
using SydaVio.Main.Services;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Character
{
    public class HealthComponent : BaseComponent
    {
        /// <summary>
        /// Bands by fraction of the maximum: death at 0 or less, low below 0.3, normal below 0.7,
        /// high otherwise.
        /// </summary>
        public enum HEALTH_STATE
        {
            STATE_DEATH,
            STATE_LOW,
            STATE_NORMAL,
            STATE_HIGH
        }

        private float amount = 100f;
        private float maxAmount = 100f;
        /// <summary>
        /// A set maximum that overrides every other source while it is above 0; it is saved as
        /// "health_max".
        /// </summary>
        private float customMax;
        private int level;
        private HEALTH_STATE state = HEALTH_STATE.STATE_HIGH;

        /// <summary>
        /// Buffer amount that damage uses up first; bufTimeout counts down only while it is above
        /// 0.
        /// </summary>
        private float bufAmount;
        private float bufTimeout;
        private Action bufEnd;

        public float Amount { get { return amount; } }

        public float MaxAmount { get { return maxAmount; } }

        public bool BafHealth { get { return bufAmount > 0f; } }

        public float GetPercentAmount()
        {
            return maxAmount > 0f ? amount / maxAmount : 0f;
        }

        public bool IsMaxAmount()
        {
            // The 0.001 tolerance lets small float error still count as full.
            return amount >= maxAmount - 0.001f;
        }

        public HEALTH_STATE GetState()
        {
            return state;
        }

        public override void Awake()
        {
            base.Awake();
            maxAmount = EvaluateMax();
            amount = maxAmount;
        }

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            customMax = storage.GetFloat("health_max", 0f);
            maxAmount = EvaluateMax();
            // A saved percent of 0.5 with a new maximum of 200 loads 100 health; the state is set
            // directly, without sending messages.
            amount = maxAmount * Mathf.Clamp01(storage.GetFloat("health_percent", 1f));
            state = EvaluateState();
        }

        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            storage.SetFloat("health_percent", GetPercentAmount());
            storage.SetFloat("health_max", customMax);
        }

        public override void OnReset()
        {
            base.OnReset();
            bufAmount = 0f;
            bufEnd = null;
            customMax = 0f;
            maxAmount = EvaluateMax();
            amount = maxAmount;
            state = EvaluateState();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // A timeout of 0 or less keeps the buffer until it is used up or removed.
            if (bufAmount > 0f && bufTimeout > 0f)
            {
                bufTimeout -= Time.deltaTime;
                if (bufTimeout <= 0f)
                {
                    RemoveBufAmount();
                }
            }
        }

        public void OnLevelUpdate(int level)
        {
            // The ratio carries over to the new maximum: 50 of 100 becomes 75 of 150. The amount
            // is set directly, so no messages are sent.
            float percent = GetPercentAmount();
            this.level = level;
            maxAmount = EvaluateMax();
            amount = maxAmount * percent;
        }

        public void OnDamageReceive(DamageBlock damageBlock)
        {
            Decrease(damageBlock.GetSummaryResistanceDamage(), damageBlock.GetSourceEntity());
        }

        public void OnRespawn()
        {
            Reset();
        }

        public void Increase(float value)
        {
            SetAmount(amount + value, null);
        }

        public void Decrease(float value, GameEntity source = null)
        {
            // A dead entity takes no more damage; only Increase, SetNewAmount, SetNewHealth and
            // the resets can bring it back above 0.
            if (state == HEALTH_STATE.STATE_DEATH) return;

            if (value > 0f && bufAmount > 0f)
            {
                // With a buffer of 30 and damage of 50, the buffer drops to 0 and ends, and 20
                // reaches health.
                float absorbed = Mathf.Min(bufAmount, value);
                bufAmount -= absorbed;
                value -= absorbed;
                if (bufAmount <= 0f)
                {
                    RemoveBufAmount();
                }
            }

            SetAmount(amount - value, source);
        }

        public void SetNewAmount(float value)
        {
            SetAmount(value, null);
        }

        public void SetNewHealth(float value)
        {
            // Setting a custom maximum also refills health to it.
            customMax = value;
            maxAmount = EvaluateMax();
            SetAmount(maxAmount, null);
        }

        public void Reset()
        {
            RemoveBufAmount();
            maxAmount = EvaluateMax();
            SetAmount(maxAmount, null);
        }

        public void AddBufAmount(float value, float timeout, Action onEnd)
        {
            // Buffers add up, the longest timeout wins, and every end callback is chained.
            bufAmount += value;
            bufTimeout = Mathf.Max(bufTimeout, timeout);
            if (onEnd != null)
            {
                bufEnd += onEnd;
            }
        }

        public void RemoveBufAmount()
        {
            bufAmount = 0f;
            bufTimeout = 0f;
            // The callbacks are detached before they run, so a callback that adds a new buffer
            // keeps that buffer's own callback.
            Action end = bufEnd;
            bufEnd = null;
            if (end != null)
            {
                end();
            }
        }

        private void SetAmount(float value, GameEntity source)
        {
            float old = amount;
            amount = Mathf.Clamp(value, 0f, maxAmount);
            if (amount != old)
            {
                // SendMessage reaches every component on this object; having no receiver isn't an
                // error.
                gameObject.SendMessage("OnHealthChanged", amount, SendMessageOptions.DontRequireReceiver);
            }

            HEALTH_STATE newState = EvaluateState();
            if (newState != state)
            {
                state = newState;
                gameObject.SendMessage("OnHealthStateChanged", state, SendMessageOptions.DontRequireReceiver);

                // Kills with no source, or by the entity itself, send no kill message.
                if (state == HEALTH_STATE.STATE_DEATH && source != null && source != Entity)
                {
                    source.SendMessage("OnKillEntity", Entity, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        private HEALTH_STATE EvaluateState()
        {
            float percent = GetPercentAmount();
            if (amount <= 0f) return HEALTH_STATE.STATE_DEATH;
            if (percent < 0.3f) return HEALTH_STATE.STATE_LOW;
            if (percent < 0.7f) return HEALTH_STATE.STATE_NORMAL;
            return HEALTH_STATE.STATE_HIGH;
        }

        private float EvaluateMax()
        {
            // A custom maximum also skips the level scaling.
            if (customMax > 0f) return customMax;

            EntityConfig config = Entity != null ? Entity.config : null;
            float hp = 0f;
            MechMakerComponent mechMaker = GetComponent<MechMakerComponent>();
            if (mechMaker != null)
            {
                hp = mechMaker.GetFullHealth();
            }
            if (hp <= 0f)
            {
                hp = config != null ? config.GetFloat("hp", 100f) : 100f;
            }

            LevelService levelService = level > 0 && config != null && GameController.instance != null ? GameController.Service<LevelService>() : null;
            if (levelService != null)
            {
                // Entities from the "heroes" table use the hero HP curve and all others the enemy
                // curve; level 0 skips scaling.
                hp = config.table == "heroes" ? levelService.EvaluateHP(hp, level) : levelService.EvaluateHPEnemy(hp, level);
            }

            // The floor of 1 keeps GetPercentAmount from dividing by zero.
            return Mathf.Max(hp, 1f);
        }
    }
}
