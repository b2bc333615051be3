/*
 * Loads an XML achievement config into schemes, rules, timers and reset lists, then counts game
 * events against those rules. ProcessEvent looks up the rules registered under an event name,
 * which is a scheme name. For each rule whose CheckEvent accepts the data, it increments the
 * rule's counter, pushes the rule's timers (bumping a timer's own counter when it fires), zeroes
 * the counters listed for that rule and raises ACHIEVEMENT_UPDATE. Update ticks every timer about
 * once a second so old timestamps expire. The counters dictionary is the saved state, and the
 * loaders must run schemes, then rules, then timers.
 */
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Helpers;
using SydaVio.Extensions;
using SydaVio.Main.Helpers;
using UnityEngine;

namespace SydaVio.Achievements
{
    class AchievementService : BaseService
    {
        const string CONFPATH = "data/config/charactertasks/achievements.xml";

        /// <summary>
        /// Event raised after every counter change; SteamAchievementService attaches to it and
        /// rechecks its counters each time.
        /// </summary>
        public const string ACHIEVEMENT_UPDATE = "A_UPD";

        private XmlDocument m_Document;

        /// <summary>
        /// Maps a rule name to the counter names that ProcessEvent sets to 0 each time that rule
        /// matches.
        /// </summary>
        Dictionary<string, List<string>> m_Reseters = new Dictionary<string, List<string>>();

        // update timers 1 time per second for check 'only'
        float m_TimersUpdate = 1f;
        /// <summary>
        /// m_TimersUpdate is reloaded from this after each tick, so leftover negative time is
        /// dropped rather than carried into the next interval.
        /// </summary>
        float m_TimersUpdateMax = 1f;
        /// <summary>
        /// Flat list of every timer, ticked by Update and searched by name in IsTimer,
        /// GetTimerSeconds and GetTimerCount; the first timer with a matching name answers.
        /// </summary>
        List<RuleTimer> m_AllTimers = new List<RuleTimer>();
        /// <summary>
        /// Timers grouped by the rule they watch; LoadRules creates an empty list per rule so
        /// LoadTimers and ProcessEvent can index by rule name.
        /// </summary>
        Dictionary<string, List<RuleTimer>> m_Timers = new Dictionary<string, List<RuleTimer>>();

        /// <summary>
        /// Counter values keyed by rule name, timer name or any realtime counter name, all in one
        /// key space, so a rule and a timer with the same name share one count.
        /// </summary>
        Dictionary<string, int> m_Counters = new Dictionary<string, int>(); // rule

        /// <summary>
        /// Scheme name to the rules compiled against it; ProcessEvent uses the incoming event name
        /// as this key.
        /// </summary>
        Dictionary<string, List<Rule>> m_SchemeToRules = new Dictionary<string, List<Rule>>();
        Dictionary<string, Rule> m_Rules = new Dictionary<string, Rule>();
        Dictionary<string, Scheme> m_Schemes = new Dictionary<string, Scheme>();

        /// <summary>
        /// Starts with an empty counter dictionary, so every rule is seeded with its defaultCount
        /// or 0 and every timer with 0.
        /// </summary>
        public AchievementService()
        {
            m_Document = new XmlDocument();
            m_Document.XmlResolver = new XmlDummyResolver();
            m_Document.Load(PathUtils.GetPath(CONFPATH));

            LoadSchemes();
            LoadRules();
            LoadTimers();
            LoadReseters();
        }

        /// <summary>
        /// Used by Deserialize: saved counters are kept, and LoadRules and LoadTimers only add
        /// names missing from them, so saved values win over defaultCount. counters must not be
        /// null, since LoadRules calls ContainsKey on it.
        /// </summary>
        public AchievementService(Dictionary<string, int> counters)
        {
            m_Document = new XmlDocument();
            m_Document.XmlResolver = new XmlDummyResolver();
            m_Document.Load(PathUtils.GetPath(CONFPATH));

            m_Counters = counters;

            LoadSchemes();
            LoadRules();
            LoadTimers();
            LoadReseters();
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();

            // Registers DrawAchievementConsole with MegaConsole under the page name
            // "Achievements".
            MegaConsole.AddFunc("Achievements", DrawAchievementConsole);
        }

        /// <summary>
        /// Text of the debug field, kept as a field because the immediate-mode GUI redraws every
        /// frame and needs the typed value between calls.
        /// </summary>
        private string currentCounter = "";
        /// <summary>
        /// Debug panel. ADD adds 1 to the typed counter, and each listed task gets a button
        /// labelled event:remaining that adds the remaining amount. For example, a task whose
        /// GetCount is 10 and GetCompletedCount is 3 shows "ev:7" and adds 7.
        /// </summary>
        public int DrawAchievementConsole()
        {
            GUILayout.BeginVertical(GUILayout.Width(150));

            currentCounter = GUILayout.TextField(currentCounter);
            if (GUILayout.Button("ADD"))
            {
                GameController.Service<AchievementService>().IncreaseRealtimeCounter(currentCounter, 1);
            }

            GUILayout.Space(1);

            var allSets = GameController.Service<CharacterTaskService>().sets;
            foreach (var set in allSets)
            {
                foreach (var subSet in set.subSets)
                {
                    if (subSet.isLocked)
                        continue;

                    foreach (var part in subSet.parts)
                    {
                        if (!part.isLocked)
                            continue;

                        foreach (var counter in part.tasks)
                        {
                            var ev = counter.ev;
                            var value = counter.GetCount() - counter.GetCompletedCount();

                            if (GUILayout.Button(ev + ":" + value))
                            {
                                IncreaseRealtimeCounter(ev, value);
                                GameController.Service<CharacterTaskService>().UpdateCurrentCounters();
                            }

                        }
                    }
                }
            }
            
            
            GUILayout.EndVertical();



            return 0;
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();

            // Counts real frame time down. When it reaches zero, every timer gets one Update,
            // which drops at most its single oldest expired timestamp.
            m_TimersUpdate -= Time.deltaTime;
            if (m_TimersUpdate <= 0)
            {
                m_TimersUpdate = m_TimersUpdateMax;
                for (int i = 0; i < m_AllTimers.Count; i++)
                {
                    m_AllTimers[i].Update();
                }
            }
        }

        /// <summary>
        /// Each resets/reset node names a rule and lists counter names to zero when that rule
        /// matches; a second reset for the same rule throws ArgumentException from Dictionary.Add.
        /// </summary>
        public void LoadReseters()
        {
            var resets = m_Document.DocumentElement.SelectNodes("resets/reset");
            for (int i = 0; i < resets.Count; i++)
            {
                var ruleName = resets[i].GetStringAttribute("rule");

                List<string> counters = new List<string>();
                var counterNodes = resets[i].SelectNodes("counter");
                for (int j = 0; j < counterNodes.Count; j++)
                {

                    counters.Add(counterNodes[j].GetStringAttribute("name"));
                }

                m_Reseters.Add(ruleName, counters);
            }
        }

        /// <summary>
        /// Each scheme becomes both a Scheme (the typed layout of its event data) and an empty rule
        /// list; a duplicate scheme name throws from Add.
        /// </summary>
        public void LoadSchemes()
        {
            var schemes = m_Document.DocumentElement.SelectNodes("schemes/scheme");
            for (int i = 0; i < schemes.Count; i++)
            {
                var name = schemes[i].GetStringAttribute("name");
                var scheme = new Scheme(schemes[i]);
                m_Schemes.Add(name, scheme);
                m_SchemeToRules.Add(name, new List<Rule>());
            }
        }

        /// <summary>
        /// Compiles each rule against the scheme it names and registers it under that scheme's
        /// event name. An unknown scheme throws KeyNotFoundException, and a duplicate rule name
        /// throws from m_Rules.Add.
        /// </summary>
        public void LoadRules()
        {
            var rules = m_Document.DocumentElement.SelectNodes("rules/rule");
            for (int i = 0; i < rules.Count; i++)
            {
                var name = rules[i].GetStringAttribute("name");
                var scheme = rules[i].GetStringAttribute("scheme");
                var defaultCount = rules[i].GetStringAttribute("defaultCount");

                var _scheme = m_Schemes[scheme];
                var rule = _scheme.CompileRule(rules[i], name);

                m_Rules.Add(name, rule);
                m_SchemeToRules[scheme].Add(rule);
                // Counters restored from a save are left alone and only new rule names are seeded.
                // For example, defaultCount="5" gives 5 on a fresh start, while a saved value of 2
                // stays 2. Non-numeric text makes int.Parse throw.
                if (!m_Counters.ContainsKey(name))
                {
                    if (!string.IsNullOrEmpty(defaultCount))
                    {
                        m_Counters.Add(name, int.Parse(defaultCount));
                    }
                    else
                    {
                        m_Counters.Add(name, 0);
                    }
                }

                // The empty list lets ProcessEvent iterate timers for every rule, including rules
                // without timers, and lets LoadTimers append.
                m_Timers.Add(name, new List<RuleTimer>());
            }
        }

        /// <summary>
        /// Must run after LoadRules, because m_Timers[ruleName] throws KeyNotFoundException for a
        /// rule not yet loaded. The timeout is read in seconds and stored in milliseconds. For
        /// example, timeout="30" count="5" fires once 5 matches are held before the older ones
        /// expire after 30000 ms.
        /// </summary>
        public void LoadTimers()
        {
            var timers = m_Document.DocumentElement.SelectNodes("timers/timer");
            for (int i = 0; i < timers.Count; i++)
            {
                var name = timers[i].GetStringAttribute("name");
                var ruleName = timers[i].GetStringAttribute("rule");
                var timeout = timers[i].GetStringAttribute("timeout");
                var count = timers[i].GetStringAttribute("count");

                var _timer = new RuleTimer(name, long.Parse(timeout) * 1000, int.Parse(count));

                m_Timers[ruleName].Add(_timer);
                m_AllTimers.Add(_timer);

                // Timer counters start at 0 unless a save already holds a value under that name.
                if (!m_Counters.ContainsKey(name))
                {
                    m_Counters.Add(name, 0);
                }
            }
        }

        #region Handle Events
        /// <summary>
        /// eventName selects a scheme, and data must follow that scheme's event order, since
        /// Rule.CheckEvent reads it by position. Unknown event names are ignored. Each matching
        /// rule raises ACHIEVEMENT_UPDATE separately, so an event matching two rules raises it
        /// twice.
        /// </summary>
        public void ProcessEvent(string eventName, params object[] data)
        {
            if (m_SchemeToRules.ContainsKey(eventName))
            {
                var rls = m_SchemeToRules[eventName];
                for (int i = 0; i < rls.Count; i++)
                {
                    if (rls[i].CheckEvent(data))
                    {
                        m_Counters[rls[i].name]++; // rule counters don't cleared
                        // push timer tick
                        for (int j = 0; j < m_Timers[rls[i].name].Count; j++)
                        {
                            // Push returns true once the timer holds its required number of recent
                            // matches; the timer's own counter, keyed by timer name, then rises by
                            // one.
                            if (m_Timers[rls[i].name][j].Push())
                            {
                                m_Counters[m_Timers[rls[i].name][j].name]++;
                            }
                        }

                        // clear counter
                        if (m_Reseters.ContainsKey(rls[i].name))
                        {
                            for (int j = 0; j < m_Reseters[rls[i].name].Count; j++)
                            {
                                // Resets run after the increments above, so a rule that lists its
                                // own name or its timers' names leaves those counters at 0 after
                                // this event.
                                m_Counters[m_Reseters[rls[i].name][j]] = 0;
                            }
                        }

                        GlobalEvents.Execute(ACHIEVEMENT_UPDATE);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by name over every timer; the first match answers.
        /// </summary>
        public bool IsTimer(string ev)
        {
            for (int j = 0; j < m_AllTimers.Count; j++)
            {
                if (m_AllTimers[j].name == ev)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the timer window in whole seconds, or 0 when no timer has this name.
        /// </summary>
        public int GetTimerSeconds(string ev)
        {
            for (int j = 0; j < m_AllTimers.Count; j++)
            {
                if (m_AllTimers[j].name == ev)
                {
                    return m_AllTimers[j].GetSeconds();
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the number of matches the timer needs to fire, or 0 when no timer has this name.
        /// </summary>
        public int GetTimerCount(string ev)
        {
            for (int j = 0; j < m_AllTimers.Count; j++)
            {
                if (m_AllTimers[j].name == ev)
                {
                    return m_AllTimers[j].GetCount();
                }
            }

            return 0;
        }

        /// <summary>
        /// Names that were never seeded yield 0, because TryGetValue leaves c at its default.
        /// </summary>
        public int GetCount(string ev)
        {
            int c = 0;
            m_Counters.TryGetValue(ev, out c);

            return c;
        }
        #endregion

        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            base.Serialize(directory, data, dtWorld);
            // Stores the dictionary reference itself under "counters"; Deserialize reads the same
            // key.
            data["counters"] = m_Counters;
        }

        public static AchievementService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            // The as-cast yields null when the entry is missing or of another type, and the
            // counters constructor then fails in LoadRules.
            var service = new AchievementService(data["counters"] as Dictionary<string, int>);

            return service;
        }

        /// <summary>
        /// Overwrites or creates the counter and raises ACHIEVEMENT_UPDATE; unlike ProcessEvent, no
        /// timers or resets run.
        /// </summary>
        public void SetRealtimeCounter(string counter, int value)
        {
            m_Counters[counter] = value;
            GlobalEvents.Execute(ACHIEVEMENT_UPDATE);
        }

        /// <summary>
        /// Adds value to a counter, creating it at 0 first, so 3 on an unknown name gives 3; a
        /// negative value lowers the count.
        /// </summary>
        public void IncreaseRealtimeCounter(string counter, int value)
        {
            if (!m_Counters.ContainsKey(counter))
            {
                m_Counters[counter] = 0;
            }
            m_Counters[counter] += value;
            GlobalEvents.Execute(ACHIEVEMENT_UPDATE);
        }
    }
}
