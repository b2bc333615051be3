/*
 * Runs an in-game 24-hour clock split into seven phases, whose begin, middle and end hours are
 * read from the "daytime" database table. Each Update advances the clock. When the clock nears the
 * current phase's middle hour, it starts a lighting blend toward the next phase and feeds a 0..1
 * progress plus both phase indices to LightController.Tick. The phase switches once the clock
 * enters the next phase's bounds, and the switch is announced through GlobalEvents and an audio
 * switch. State is saved to and restored from a Hashtable, packed into string arrays for event
 * messages, or jumped with SetHours and Reverse, which re-derive the phase and resync lighting.
 */
using SydaVio.Core;
using SydaVio.Main.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SydaVio.Services
{
    public class DayTimeService : BaseService
    {
        /// <summary>
        /// Declaration order matters: the constructor reads table rows by casting 0..6 to this
        /// enum, and GetNextPhase wraps from index 6 back to 0.
        /// </summary>
        public enum ePhase
        {
            PHASE_EARLY_MORNING,
            PHASE_MORNING,
            PHASE_DAY,
            PHASE_EVENING,
            PHASE_TWILIGHT,
            PHASE_NIGHT,
            PHASE_DARK_NIGHT,
        }

        /// <summary>
        /// Event codes compared in OnDayTimeServiceCallback. BEGIN carries the full blend state,
        /// and CHANGE carries only clock, day and speed.
        /// </summary>
        const byte DAY_TIME_SERVICE_CHANGE = 26;
        const byte DAY_TIME_SERVICE_BEGIN = 27;
        const byte DAY_TIME_SERVICE_REQUEST = 28;

        /// <summary>
        /// Key raised with the new ePhase when the constructor sets the start phase, when a phase
        /// change is detected, and when a BEGIN message arrives; UpdateHours does not raise it.
        /// </summary>
        public static string CHANGE_PHASE_KEY = "CHANGE_PHASE_KEY";

        /// <summary>
        /// Phase to row-name map for the daytime table, also used as the audio switch value and the
        /// console label.
        /// </summary>
        public Dictionary<ePhase, String> currentTablePhases = new Dictionary<ePhase, string>() {
           { ePhase.PHASE_EARLY_MORNING, "EarlyMorning" },
            { ePhase.PHASE_MORNING, "Morning" },
            { ePhase.PHASE_DAY, "Day" },
            { ePhase.PHASE_EVENING, "Evening" },
            { ePhase.PHASE_TWILIGHT, "Twilight" },
            { ePhase.PHASE_NIGHT, "Night" },
            { ePhase.PHASE_DARK_NIGHT, "DarkNight" },
        };

        public ePhase currentPhase { get; private set; }
        /// <summary>
        /// Hour of day, kept in 0..24 by the wrap in UpdateTime and the fold in UpdateHours.
        /// </summary>
        public float currentPhaseTime { get; private set; }
        public int currentDay { get; private set; }

        float sendTimeout = 0f;
        const float sendMaxTimeout = .05f;

        /// <summary>
        /// Per phase, Key is the begin hour and Value the end hour; Value is below Key when a phase
        /// spans midnight.
        /// </summary>
        Dictionary<ePhase, KeyValuePair<float, float>> phaseTimesBounds = new Dictionary<ePhase, KeyValuePair<float, float>>();
        /// <summary>
        /// Middle hour of each phase; lighting blends run from one phase's middle to the next
        /// phase's middle.
        /// </summary>
        Dictionary<ePhase, float> middleTime = new Dictionary<ePhase, float>();

        /// <summary>
        /// Update does nothing until OnServiceStart, a BEGIN message or the console toggle sets
        /// this.
        /// </summary>
        bool serviceEnabled;

        /// <summary>
        /// Blend progress 0..1 derived from lerpTimeout and maxDuration.
        /// </summary>
        float lerpValue;
        /// <summary>
        /// Game hours left in the current blend; it counts down at the same rate the clock
        /// advances.
        /// </summary>
        float lerpTimeout;
        /// <summary>
        /// Divisor on real time: the clock gains deltaTime/mult hours per frame, so at 30 one game
        /// hour lasts 30 real seconds.
        /// </summary>
        float mult = 30;
        /// <summary>
        /// Arms the blend start so it fires only once per phase, near its middle.
        /// </summary>
        bool isNeedStartLerp = true;
        float maxDuration;

        /// <summary>
        /// Phase indices passed to LightController.Tick as the blend's start and target phases.
        /// </summary>
        int v1;
        int v2;

        /// <summary>
        /// Loads bounds and middles for every phase, then starts at day 0 on the morning middle
        /// hour. Because isNeedStartLerp begins true, the first Update immediately starts a blend
        /// toward Day.
        /// </summary>
        public DayTimeService()
        {
            var times = GameController.instance.database.GetTable("daytime");

            for (int i = 0; i < currentTablePhases.Count; i++)
            {
                phaseTimesBounds[(ePhase)i] =
                    new KeyValuePair<float, float>(times.GetFloat(currentTablePhases[(ePhase)i], "begin"), times.GetFloat(currentTablePhases[(ePhase)i], "end"));
                middleTime[(ePhase)i] = times.GetFloat(currentTablePhases[(ePhase)i], "middle");
            }

            currentDay = 0;

            currentPhase = ePhase.PHASE_MORNING;


            currentPhaseTime = middleTime[currentPhase];

            maxDuration = GetDuration();

            lerpTimeout = maxDuration;
            // Raised during construction, so only listeners already registered see the starting
            // phase; Deserialize also passes through here before Load overwrites it.
            GlobalEvents.Execute(CHANGE_PHASE_KEY, currentPhase);
        }

        public override void OnServiceStart()
        {
            serviceEnabled = true;
            SydaVio.Main.Helpers.MegaConsole.AddFunc("DayTime Controller", MegaConsole);
        }

        /// <summary>
        /// Hours from the current phase's middle to the next phase's middle, adding 24 when the
        /// next middle is earlier. For example, middles 22 and 2 give 2 + 24 - 22 = 4.
        /// </summary>
        private float GetDuration()
        {
            if (middleTime[GetNextPhase()] > middleTime[currentPhase])
            {
                return middleTime[GetNextPhase()] - middleTime[currentPhase];
            }
            return middleTime[GetNextPhase()] + 24f - middleTime[currentPhase];
        }

        /// <summary>
        /// True while the clock is within 0.1 hour of the current middle and the start is still
        /// armed. At speed 30 and 60 fps the clock moves about 0.00056 hour per frame, so the
        /// 0.2-hour window spans many frames.
        /// </summary>
        bool IsNeedToStartLerp()
        {
            return Math.Abs(middleTime[currentPhase] - currentPhaseTime) < .1f && isNeedStartLerp;
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        /// <summary>
        /// Order matters: the blend start is checked against the phase still in effect before a
        /// phase change can replace it; then the change is applied, then lighting is ticked.
        /// </summary>
        void UpdateTime()
        {
            currentPhaseTime += Time.deltaTime / mult;
            lerpTimeout -= Time.deltaTime / mult;

            // The wrap resets to exactly 0, dropping any overshoot past 24.
            if (currentPhaseTime >= 24f)
            {
                currentDay++;
                currentPhaseTime = 0f;
            }

            if (IsNeedToStartLerp())
            {
                maxDuration = GetDuration();
                lerpTimeout = maxDuration;
                lerpValue = 0f;
                isNeedStartLerp = false;
                // Captured at blend start so Tick keeps blending between the same pair even after
                // currentPhase moves on.
                v1 = (int)currentPhase;
                v2 = (int)GetNextPhase();
            }

            if (IsPhaseChanged())
            {
                // Re-arms the blend start, so the next blend begins when the clock reaches the new
                // phase's middle.
                isNeedStartLerp = true;
                currentPhase = GetNextPhase();
                GlobalEvents.Execute(CHANGE_PHASE_KEY, currentPhase);
                AudioHelper.SetSwitch("CurrentPhase", currentTablePhases[currentPhase]);
            }

            // Once the blend's time is used up, no Tick is sent until the next blend resets
            // lerpTimeout.
            if (lerpTimeout <= 0) return;

            // For example, maxDuration 4 with lerpTimeout 1 gives lerpValue 1 - 1/4 = 0.75.
            lerpValue = 1 - lerpTimeout / maxDuration;

            GameController.Service<LightController>().Tick(lerpValue, v1, v2);
        }

        /// <summary>
        /// Same blend and phase steps as UpdateTime, but the clock is not advanced here and no
        /// audio switch is set; currentPhaseTime only changes through CHANGE or BEGIN messages.
        /// </summary>
        void UpdateClientTime()
        {
            lerpTimeout -= Time.deltaTime / mult;

            if (IsNeedToStartLerp())
            {
                maxDuration = GetDuration();
                lerpTimeout = maxDuration;
                lerpValue = 0f;
                isNeedStartLerp = false;
                v1 = (int)currentPhase;
                v2 = (int)GetNextPhase();
            }

            if (IsPhaseChanged())
            {
                isNeedStartLerp = true;
                currentPhase = GetNextPhase();
                GlobalEvents.Execute(CHANGE_PHASE_KEY, currentPhase);
            }

            if (lerpTimeout <= 0) return;
            lerpValue = 1 - lerpTimeout / maxDuration;
            GameController.Service<LightController>().Tick(lerpValue, v1, v2);
        }

        public override void Update()
        {
            if (!serviceEnabled) return;

            UpdateTime();
        }

        /// <summary>
        /// True when the clock lies strictly inside the next phase's bounds. A wrapping end gets 24
        /// added, so bounds 22..3 become 22..27 and the test holds for clock values above 22.
        /// </summary>
        bool IsPhaseChanged()
        {
            ePhase next = GetNextPhase();

            float old = phaseTimesBounds[next].Key;
            float _new = phaseTimesBounds[next].Value;

            if (_new < old)
            {
                _new += 24;
            }

            return old < currentPhaseTime && currentPhaseTime < _new;
        }

        /// <summary>
        /// Wraps after PHASE_DARK_NIGHT (index 6) back to PHASE_EARLY_MORNING.
        /// </summary>
        public ePhase GetNextPhase()
        {
            int prev = (int)currentPhase;
            if (prev == 6)
            {
                return ePhase.PHASE_EARLY_MORNING;
            }
            else
                return (ePhase)prev + 1;
        }

        /// <summary>
        /// Uniform random hour between the current phase's begin and end bounds as stored.
        /// </summary>
        public float GetRandomTimeInPhase()
        {
            return UnityEngine.Random.Range(phaseTimesBounds[currentPhase].Key, phaseTimesBounds[currentPhase].Value);
        }

        public bool IsPhase(ePhase phase)
        {
            return phase == currentPhase;
        }

        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            var dt = new Hashtable();
            Save(dt);
            // Hashtable.Add throws if data already holds a "daytime" key.
            data.Add("daytime", dt);
        }
        public static DayTimeService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            // Construction reads the database and raises CHANGE_PHASE_KEY before Load replaces the
            // state.
            DayTimeService it = new DayTimeService();

            it.Load(data["daytime"] as Hashtable);

            return it;
        }

        /// <summary>
        /// BEGIN expects the eight strings of SaveBeginingParams in their order and enables the
        /// service. CHANGE expects the three strings of Save and is applied only once the service
        /// is enabled. Numbers are written with ToString and read with Parse under the current
        /// culture, so both ends need the same number format.
        /// </summary>
        void OnDayTimeServiceCallback(byte eventCode, object content, int senderId)
        {
            {
                if (eventCode == DAY_TIME_SERVICE_BEGIN)
                {
                    string[] tab = content as string[];
                    if (tab != null && tab.Length > 0)
                    {
                        currentPhaseTime = float.Parse(tab[0]);
                        currentDay = int.Parse(tab[1]);
                        mult = float.Parse(tab[2]);
                        lerpValue = float.Parse(tab[3]);
                        lerpTimeout = float.Parse(tab[4]);
                        isNeedStartLerp = bool.Parse(tab[5]);
                        currentPhase = (ePhase)Enum.Parse(typeof(ePhase), tab[6]);

                        maxDuration = float.Parse(tab[7]);

                        serviceEnabled = true;
                        GlobalEvents.Execute(CHANGE_PHASE_KEY, currentPhase);
                    }
                }

                if (eventCode == DAY_TIME_SERVICE_CHANGE && serviceEnabled)
                {
                    string[] tab = content as string[];
                    if (tab != null && tab.Length > 0)
                    {
                        currentPhaseTime = float.Parse(tab[0]);
                        currentDay = int.Parse(tab[1]);
                        mult = float.Parse(tab[2]);
                    }
                }
            }
        }

        /// <summary>
        /// Order must match indices 0..2 read by the CHANGE branch.
        /// </summary>
        string[] Save()
        {
            return new string[] {
                currentPhaseTime.ToString(),
                currentDay.ToString(),
                mult.ToString()
            };
        }
        /// <summary>
        /// Order must match indices 0..7 read by the BEGIN branch; the phase goes by enum name and
        /// is read back with Enum.Parse.
        /// </summary>
        string[] SaveBeginingParams()
        {
            return new string[] {
                currentPhaseTime.ToString(),
                currentDay.ToString(),
                mult.ToString(),
                lerpValue.ToString(),
                lerpTimeout.ToString(),
                isNeedStartLerp.ToString(),
                currentPhase.ToString(),
                maxDuration.ToString()
            };
        }

        /// <summary>
        /// Uses Add, so dt must not already contain these keys.
        /// </summary>
        public void Save(Hashtable dt)
        {
            dt.Add("currentTime", currentPhaseTime);
            dt.Add("currentDay", currentDay);
            dt.Add("currentPhase", currentPhase);
            dt.Add("lerpTimeout", lerpTimeout);
            dt.Add("lerpValue", lerpValue);
            dt.Add("isNeedStartLerp", isNeedStartLerp);
            dt.Add("maxDuration", maxDuration);
            dt.Add("v1", v1);
            dt.Add("v2", v2);
        }

        /// <summary>
        /// Unboxing casts need exactly the types Save stored (float, int, ePhase, bool), or they
        /// throw InvalidCastException.
        /// </summary>
        public void Load(Hashtable dt)
        {
            currentPhaseTime = (float)dt["currentTime"];
            currentDay = (int)dt["currentDay"];
            currentPhase = (ePhase)dt["currentPhase"];
            lerpTimeout = (float)dt["lerpTimeout"];
            lerpValue = (float)dt["lerpValue"];
            isNeedStartLerp = (bool)dt["isNeedStartLerp"];
            maxDuration = (float)dt["maxDuration"];
            v1 = (int)dt["v1"];
            v2 = (int)dt["v2"];
        }

        /// <summary>
        /// Debug panel drawn by MegaConsole: a toggle for serviceEnabled, read-only clock and blend
        /// sliders whose results are discarded, and a speed slider that writes mult within 0.1..30.
        /// </summary>
        int MegaConsole()
        {
            GUILayout.BeginVertical(GUILayout.Width(150f));
            serviceEnabled = GUILayout.Toggle(serviceEnabled, "Enable time");
            GUILayout.Label("Time:" + (int)currentPhaseTime + " hrs, Phase:" + currentTablePhases[currentPhase]);
            GUILayout.HorizontalSlider(currentPhaseTime, 0, 24);
            GUILayout.Label("Lighting phase:");
            GUILayout.HorizontalSlider(lerpTimeout, 0, maxDuration);
            GUILayout.Label("Speed");
            mult = GUILayout.HorizontalSlider(mult, .1f, 30);
            GUILayout.EndVertical();
            return 0;
        }

        /// <summary>
        /// Twilight counts as night alongside Night and DarkNight.
        /// </summary>
        internal bool IsNight()
        {
            return currentPhase == ePhase.PHASE_DARK_NIGHT ||
                   currentPhase == ePhase.PHASE_TWILIGHT ||
                   currentPhase == ePhase.PHASE_NIGHT;
        }

        internal string GetCurrentPhaseName()
        {
            return currentTablePhases[currentPhase];
        }

        internal void SetHours(float p)
        {
            currentPhaseTime = p;
            UpdateHours();
        }

        /// <summary>
        /// Jumps to 18:00 when the clock is strictly between 1 and 5, otherwise to 03:00. In both
        /// cases it then re-derives the phase and lighting.
        /// </summary>
        public void Reverse()
        {
            if (currentPhaseTime > 1f && currentPhaseTime < 5f)
            {
                currentPhaseTime = 18;
            }
            else
            {
                currentPhaseTime = 3f;
            }
            UpdateHours();
        }

        /// <summary>
        /// Folds hours above 24 into extra days and takes the phase whose bounds strictly contain
        /// the clock; a phase crossing midnight matches above its begin or below its end. If no
        /// phase matches, as on an exact bound, the old phase stays; if several match, the last
        /// enumerated wins. No CHANGE_PHASE_KEY event is raised here.
        /// </summary>
        public void UpdateHours()
        {
            while (currentPhaseTime > 24)
            {
                currentPhaseTime -= 24;
                currentDay++;
            }

            foreach (var item in phaseTimesBounds)
            {
                if (item.Value.Value < item.Value.Key
                    ? (currentPhaseTime > item.Value.Key || currentPhaseTime < item.Value.Value)
                    : (currentPhaseTime > item.Value.Key && currentPhaseTime < item.Value.Value))
                {
                    currentPhase = item.Key;
                }
            }
            // Blend bookkeeping is reset to the new phase, with the start re-armed so a fresh
            // blend begins at its middle; lighting is then resynced.
            lerpTimeout = GetDuration();
            isNeedStartLerp = true;
            maxDuration = GetDuration();
            v1 = (int)currentPhase;
            v2 = (int)GetNextPhase();
            GameController.Service<LightController>().Sync();
        }
    }
}
