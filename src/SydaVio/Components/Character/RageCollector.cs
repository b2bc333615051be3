/*
 * Keeps the player's rage on a 0..100 scale and announces changes through the RAGE_CHANGED global
 * event, with the value passed through Remap toward 0..1. While overdrive runs, Update drains the
 * value and ends overdrive at zero. During that time SetValue ignores all writes, so gains and
 * losses only count outside overdrive. StartOverdrive applies the current character's overdrive
 * effects, and StopOverdrive removes them from every party slot. The value is saved under the key
 * ragecollector and restored through SetValue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SydaVio.DamageSystem.Components;
using SydaVio.Core;
using SydaVio.Entities.Player;


using SydaVio.Achievements;
using SydaVio.Services;

using SydaVio.Extensions;
using SydaVio.Main.Helpers;

namespace SydaVio.Components.Character
{
    public class RageCollector : BaseService
    {
        public const string EVENT_RAGE_CHANGED = "RAGE_CHANGED";

        private const float max_value_c = 100f;
        private const float min_value_c = 0f;

        float m_RageValue;

        /// <summary>
        /// Names of the effects StartOverdrive applied. StopOverdrive removes exactly these, then
        /// empties the list.
        /// </summary>
        public List<string> addedEffects = new List<string>();

        /// <summary>
        /// Drain per second during overdrive; at 10, a full bar of 100 empties in 10 seconds.
        /// </summary>
        public float overdriveSpeed = 10f;
        bool isOverdrive = false;

        public RageCollector()
        {
            SetValue(0f);
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();
            // Adds a debug console panel whose buttons move rage by 10 in either direction.
            MegaConsole.AddFunc("Rage",OnRageGUI);
            SetValue(0f);
        }

        public int OnRageGUI()
        {
            GUILayout.BeginVertical(GUILayout.Width(150));
            if (GUILayout.Button("Rage+", new GUILayoutOption[]{}))
            {
                Increase(10f);
            }
            if (GUILayout.Button("Rage-", new GUILayoutOption[] { }))
            {
                Decrease(10f);
            }
            GUILayout.EndVertical();
            return 0;
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        /// <summary>
        /// Runs every frame because NeedUpdate returns true, but only changes rage in overdrive. It
        /// writes the field directly because SetValue refuses writes then. Example: at 60 frames
        /// per second and speed 10, each frame removes about 0.17.
        /// </summary>
        public override void Update()
        {
            if (isOverdrive)
            {
                m_RageValue -= Time.deltaTime * overdriveSpeed;

                // Clamped to 0 before StopOverdrive so the last event reports an empty bar.
                if(m_RageValue <= 0f)
                {
                    m_RageValue = 0f;
                    StopOverdrive();
                }

                RaiseChangeEvent();
            }
        }

        public bool IsFull()
        {
            return m_RageValue >= max_value_c;
        }

        public bool IsOverdrive()
        {
            return isOverdrive;
        }

        public void StopOverdrive()
        {
            isOverdrive = false;

            // Visits slots 0..3 and skips empty ones, removing the recorded effects from every
            // present character, not only the current one.
            for(int i = 0; i < 4; i++)
            {
                GameEntity charEntity = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(i);

                if (charEntity == null)
                    continue;

                DamageEffectProcessor deProcessor = charEntity.GetComponent<DamageEffectProcessor>();

                if(deProcessor != null)
                {
                    foreach(string eff in addedEffects)
                        deProcessor.RemoveEffect(eff);
                }
            }
            addedEffects.Clear();
        }

        /// <summary>
        /// Zeroes the value without raising the change event or leaving overdrive, so listeners
        /// keep the old value until the next change.
        /// </summary>
        public void Clear()
        {
            m_RageValue = 0f;
        }

        /// <summary>
        /// Starting overdrive does not check or spend rage; draining is left to Update. If the
        /// current character lacks MechMakerComponent or DamageEffectProcessor, overdrive still
        /// starts, with no effects.
        /// </summary>
        public void StartOverdrive()
        {
            isOverdrive = true;
            CharacterEntity entity = GameController.instance.playerEntity.GetCurrentCharacter();
            MechMakerComponent mechComp = entity.GetComponent<MechMakerComponent>();
            DamageEffectProcessor deProcessor = entity.GetComponent<DamageEffectProcessor>();

            if(mechComp != null && deProcessor != null)
            {
                addedEffects.Clear();

                string[] arr = mechComp.GetStringArray("overdrive_effect");

                foreach(string eff in arr)
                {
                    deProcessor.AddEffect(eff);
                    addedEffects.Add(eff);
                }
            }
        }

        public void RaiseChangeEvent()
        {
            GlobalEvents.Execute(RageCollector.EVENT_RAGE_CHANGED, new object[]
            {
                Helpers.MathfHelper.Remap(min_value_c,max_value_c,m_RageValue,0f,1f),
            });
        }

        /// <summary>
        /// Writes are dropped during overdrive. Crossing from below 100 to 100 or more plays the
        /// rage sound, reports OVERDRIVE_FILLED and pushes the tutorial card once; staying full
        /// does not repeat this.
        /// </summary>
        public void SetValue(float val)
        {
            if (IsOverdrive())
                return;

            if(m_RageValue < max_value_c && val >= max_value_c)
            {
                AudioHelper.PostEvent("Play_Ragebar");
                GameController.Service<AchievementService>().ProcessEvent("OVERDRIVE_FILLED");

                if(GameController.Service<TutorialNarrativeService>() != null)
                {
                    GameController.Service<TutorialNarrativeService>().PushCardOnce("overdrive_full");
                }
            }

            // Clamped to 0..100 after the crossing check, so a request of 130 is stored as 100 and
            // still triggers the crossing.
            m_RageValue = val;
            if (m_RageValue > max_value_c) m_RageValue = max_value_c;
            if (m_RageValue < 0f) m_RageValue = 0f;

            RaiseChangeEvent();
        }

        public void Increase(float dv)
        {
            if(!IsOverdrive())
            {
                SetValue(m_RageValue + dv);
            }
        }

        public void Decrease(float dv)
        {
            SetValue(m_RageValue - dv);
        }

        public float GetValue()
        {
            return m_RageValue;
        }

        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            base.Serialize(directory, data, dtWorld);

            Hashtable tb = new Hashtable();

            tb.Add("rage_value", m_RageValue);

            // Hashtable.Add throws if ragecollector is already in data, so this runs once per save
            // table.
            data.Add("ragecollector", tb);
        }

        public void Load(Hashtable data)
        {
            if (data != null)
            {
                // The stored object is unboxed as float, which requires the boxed float that
                // Serialize wrote. A loaded value of 100 or more also triggers the full-bar sound
                // and achievement event.
                SetValue((float)data["rage_value"]);
            }
        }

        public static RageCollector Deserialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            RageCollector res = new RageCollector();
            // A missing or non-Hashtable entry becomes null through as, so Load skips it and the
            // new collector keeps 0.
            res.Load(data["ragecollector"] as Hashtable);

            return res;
        }
    }
}
