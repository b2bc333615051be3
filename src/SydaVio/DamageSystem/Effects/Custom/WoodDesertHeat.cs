/*
 * Day-phase heat for the player. Every 0.5 s it requires the player's room group to equal the
 * configured group and the current day phase to be one of the configured phases, and it enables
 * itself if every listed effect can be enabled. While enabled, a countdown from startTimeout runs
 * down every frame and shows on a body sensor as the used fraction. At zero, OnApply hangs the
 * effects with a zero-damage block. A failed apply, or the condition lapsing, disables the effect,
 * resets the countdown, removes the icon and hides the sensor.
 */
using SydaVio.Components;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.UI.InGame;
using UnityEngine;
namespace SydaVio.DamageSystem.Effects.Custom
{
    public class WoodDesertHeat : DamageEffect
    {
        private string[] effects;
        private string group;
        private DayTimeService.ePhase[] phases;
        private string icon;

        private bool isEnabled = false;
        private float enableTimeout = 5f;
        private float enableCurrentTimeout = 5f;
        private float checkTimeout = 0.5f;
        private float checkTimeoutMax = 0.5f;
        private string sensorTag = null;

        public WoodDesertHeat(string name) : base(name)
        {
            IniSectionAccessor section = ConfigDatabase.instance.GetSection("damageeffects", name);

            enableTimeout = section.GetFloat("startTimeout");

            effects = section.GetStringArray("effect");
            group = section.GetString("group", "");

            // Names are comma-separated ePhase members, matched case-insensitively, with PHASE_DAY
            // used when the key is absent; empty entries are dropped, and an unknown name makes
            // Enum.Parse throw.
            string[] ppp = section.GetString("phase", "PHASE_DAY").Split(
                new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
            phases = new DayTimeService.ePhase[ppp.Length];
            for (int i = 0; i < ppp.Length; i++)
            {
                phases[i] = (DayTimeService.ePhase)System.Enum.Parse(typeof(DayTimeService.ePhase), ppp[i], true);
            }

            icon = section.GetString("enabledIcon", "");

            sensorTag = ConfigDatabase.instance.GetSection("damageeffects", name).GetString("sensorTag", "");
        }

        public void OnEnable()
        {
            isEnabled = true;
            enableCurrentTimeout = enableTimeout;

            if (!string.IsNullOrEmpty(icon))
            {
                GameController.Service<UIHealthCardManager>().AddEffect(this.name, icon, effectProcessor.Entity);
            }
        }

        public void OnDisable()
        {
            isEnabled = false;
            // Because of this reset, a later re-enable always starts a full countdown.
            enableCurrentTimeout = enableTimeout;

            if (!string.IsNullOrEmpty(icon))
            {
                GameController.Service<UIHealthCardManager>().RemoveEffect(this.name, effectProcessor.Entity);
            }

            if (!string.IsNullOrEmpty(sensorTag))
            {
                GameController.Service<BodySensorService>().UpdateSensor(sensorTag, 0);
                GameController.Service<BodySensorService>().HideSensor();
            }
        }

        public override bool Update()
        {
            if (isEnabled)
            {
                // The countdown can overshoot below zero by one frame's delta; the sensor clamps
                // it, so the level never exceeds 1.
                if (enableCurrentTimeout > 0)
                {
                    enableCurrentTimeout -= Time.deltaTime;
                }

                if (!string.IsNullOrEmpty(sensorTag))
                {
                    // Example: startTimeout 5 with 1.25 s left gives 1 - 1.25/5 = 0.75.
                    GameController.Service<BodySensorService>().UpdateSensor(sensorTag, 1f - Mathf.Clamp(enableCurrentTimeout, 0, 100) / enableTimeout);
                }
            }

            checkTimeout -= Time.deltaTime;

            if (checkTimeout < 0)
            {
                checkTimeout = checkTimeoutMax;
                bool ok = CheckCondition();

                if (ok && !isEnabled && CanBeEnabled())
                {
                    OnEnable();
                }
                else if (!ok && isEnabled)
                {
                    OnDisable();
                }

                // Once the countdown is at zero and the conditions still hold, OnApply is retried
                // every check interval, which is every 0.5 s.
                if (isEnabled && enableCurrentTimeout <= 0)
                {
                    OnApply();
                }
            }

            // Always returns false, without calling base.Update.
            return false;
        }

        public bool CanBeEnabled()
        {
            // Any effect the processor refuses blocks enabling, while an empty effect list allows
            // it.
            foreach (string e in effects)
            {
                if (!effectProcessor.CanBeEnabled(e))
                {
                    return false;
                }
            }

            return true;
        }

        public void OnApply()
        {
            DamageBlock b = new DamageBlock();
            b.sourceEntity = GameController.instance.god;
            b.targetEntity = effectProcessor.Entity;
			b.AddDamage(Damage.Create("physics", Damage.eDamageSubType.SPELL, 0f)
				.AddHangEffectsOnce(effects));

            effectProcessor.GetComponent<DamageProcessor>().ReceiveDamage(b);

            // проверим заново
            bool ok = true;
            // If any effect is not active afterwards, the heat switches off, and the next check
            // may re-enable it with a fresh countdown.
            foreach (string e in effects)
            {
                if (!effectProcessor.IsEffectActive(e))
                {
                    ok = false;
                    break;
                }
            }
            if (!ok)
            {
                OnDisable();
                enableCurrentTimeout = enableTimeout;
            }
        }

        public bool CheckCondition()
        {
            bool ph = false;

            for (int i = 0; i < phases.Length; i++)
            {
                if (GameController.Service<DayTimeService>().IsPhase(phases[i]))
                {
                    ph = true;
                    break;
                }
            }

            // An empty phase list leaves ph false, so the condition can never hold.
            return GameController.instance.playerEntity.GetRoomGroup() == group && ph;
        }
    }
}
