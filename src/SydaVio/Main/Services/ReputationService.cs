/*
 * Keeps one reputation number per faction (FOX, DAEMON, ROBOT); each starts at 0 and is kept
 * between -100 and 1100. Changes made here go through ChangeReputation, which queues a
 * notification card, then clamps and stores the value. It also updates achievement counters for
 * that faction and for the lowest faction, and raises REPUTATION_CHANGED to the quest system and
 * to global listeners. Killing an enemy of a faction costs 150, and a debug console panel adjusts
 * values by 50. Entities are matched to factions through their tags, and the whole dictionary is
 * saved and restored as one value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SydaVio.Services;
using SydaVio.Achievements;
using SydaVio.Core;
using SydaVio.Main.Helpers;
using SydaVio.Helpers;
using System;
using SydaVio.Entities.Enemies;

namespace SydaVio.Main.Services
{
    public class ReputationService : BaseService
    {
        public enum eFraction {
            FOX,
            DAEMON,
            ROBOT
        }

        /// <summary>
        /// ChangeReputation keeps stored values from min_reputation_value to max_reputation_value +
        /// 100, that is -100 to 1100; max_reputation_value is also the line for the FRIEND and
        /// UNFRIEND notices.
        /// </summary>
        public const int min_reputation_value = -100;
        public const int max_reputation_value = 1000;
        public const int kill_reputation_value = -150;
        /// <summary>
        /// Keyed by the eFraction value cast to int; the constructor adds one entry for each
        /// faction, set to 0.
        /// </summary>
        public Dictionary<int, int> reputation = new Dictionary<int, int>();

        public override void OnServiceStart() {
            base.OnServiceStart();
            MegaConsole.AddFunc("Fractions", GUIDraw);

            // Only the first faction the killed enemy's CheckType matches loses reputation,
            // because the loop breaks after one change.
            GlobalEvents.AttachToEvent("ENEMY_KILLED_BY_PLAYER", delegate(string name, object[] objects) {
                EnemyEntity entity = objects[0] as EnemyEntity;
                foreach (eFraction fraction in Enum.GetValues(typeof(eFraction)))
                {
                    if (entity.CheckType(fraction.ToString()))
                    {
                        ChangeReputation(fraction, kill_reputation_value);
                        break;
                    }
                }
            });
        }

        public ReputationService()
            : base()
        {
            foreach (eFraction item in Enum.GetValues(typeof(eFraction))) {
                reputation.Add((int)item, 0);
            }
        }

        /// <summary>
        /// Console panel that lists each faction's value and offers buttons that change it by 50
        /// either way; each click goes through ChangeReputation, so it also posts a card and raises
        /// the events. It always returns 0.
        /// </summary>
        public int GUIDraw()
        {
            GUILayout.BeginHorizontal(GUILayout.Width(300));
            GUILayout.BeginVertical();
            foreach (eFraction item in Enum.GetValues(typeof(eFraction))) {
                GUILayout.Label(item.ToString() + ":" + GetReputation(item));
            }            
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
            GUILayout.BeginVertical();
            foreach (eFraction item in Enum.GetValues(typeof(eFraction))) {
                if (GUILayout.Button("Increase " + item.ToString()))
                {
                    ChangeReputation(item, 50);
                }
                if (GUILayout.Button("Decrease " + item.ToString()))
                {
                    ChangeReputation(item, -50);
                }
            }                
            GUILayout.EndVertical();
            return 0;
        }

        /// <summary>
        /// The faction name is matched case-insensitively; an unknown name makes Enum.Parse throw.
        /// </summary>
        public void ChangeReputation(string fraction, int value) {
            eFraction fractionType = (eFraction)Enum.Parse(typeof(eFraction), fraction, true);
            ChangeReputation(fractionType, value);
        }

        /// <summary>
        /// The notice is chosen from the value before the change. Dropping from at least 1000 to
        /// below it gives the UNFRIEND text and the off icon, rising from below 1000 to 1000 or
        /// more gives FRIEND and on, and anything else gives PLUS or MINUS with icon p or m. So 990
        /// + 50 = 1040 gives FRIEND, and 1100 - 150 = 950 gives UNFRIEND. {{value}} in the text
        /// becomes the signed change, such as -150.
        /// </summary>
        public void ChangeReputation(eFraction fraction, int value)
        {
            // A zero change posts no card, but the stored value, the counters and the events below
            // are still updated and raised.
            if (value != 0) {
                int oldValue = GetReputation(fraction);

                if (oldValue >= max_reputation_value && oldValue + value < max_reputation_value)
                {
                    string path = string.Format("data/textures/icons/narrative/reputation/{0}/off.png", fraction.ToString().ToLower());
                    string str = ("_NARRATIVE_REPUTATION_DESCRIPTION_" + fraction.ToString().ToUpper() + "_UNFRIEND")._();
                    GameController.Service<NotificationService>().ShowCard(
                        "_NARRATIVE_REPUTATION",
                        str.Replace("{{value}}", value.ToString()),
                        path,
                        NotificationCard.ePriority.URGENT
                        );
                }
                else if (oldValue < max_reputation_value && oldValue + value >= max_reputation_value)
                {
                    string path = string.Format("data/textures/icons/narrative/reputation/{0}/on.png", fraction.ToString().ToLower());
                    string str = ("_NARRATIVE_REPUTATION_DESCRIPTION_" + fraction.ToString().ToUpper() + "_FRIEND")._();
                    GameController.Service<NotificationService>().ShowCard(
                        "_NARRATIVE_REPUTATION",
                        str.Replace("{{value}}", value.ToString()),
                        path,
                        NotificationCard.ePriority.URGENT
                        );
                }
                else
                {
                    string path = string.Format("data/textures/icons/narrative/reputation/{0}/{1}.png", fraction.ToString().ToLower(), value > 0 ? "p" : "m");
                    string str = ("_NARRATIVE_REPUTATION_DESCRIPTION_" + fraction.ToString().ToUpper() + "_" + (value > 0 ? "PLUS" : "MINUS"))._();
                    GameController.Service<NotificationService>().ShowCard(
                        "_NARRATIVE_REPUTATION",
                        str.Replace("{{value}}", value.ToString()),
                        path,
                        NotificationCard.ePriority.URGENT
                        );
                }

            }            
            reputation[(int)fraction] += value;
            // Clamping comes after the notice, so the notice compares against the unclamped sum;
            // 1050 + 100 is stored as 1100.
            if (reputation[(int)fraction] > max_reputation_value + 100) {
                reputation[(int)fraction] = max_reputation_value + 100;
            }
            if (reputation[(int)fraction] < min_reputation_value) {
                reputation[(int)fraction] = min_reputation_value;
            }
            GameController.Service<AchievementService>().SetRealtimeCounter("REPUTATION_" + fraction.ToString().ToUpper(), reputation[(int)fraction]);
            // Keys 0, 1 and 2 are FOX, DAEMON and ROBOT by their default enum values, so this is
            // the lowest of the three factions.
            int minimal = Mathf.Min(reputation[0], reputation[1], reputation[2]);
            GameController.Service<AchievementService>().SetRealtimeCounter("MINIMAL_REPUTATION", minimal);
            // Listeners are told only after the new value is stored, so any read of it during the
            // event gives the updated reputation.
            GameController.Service<SydaVio.QuestSystem.QuestSystem>().ProcessEvent("REPUTATION_CHANGED", null);
            GlobalEvents.Execute("REPUTATION_CHANGED");
        }

        /// <summary>
        /// Uses the first entity tag that equals a faction name, ignoring case; an entity with no
        /// faction tag gets max_reputation_value (1000), the FRIEND line.
        /// </summary>
        public int GetReputation(GameEntity entity) {
            foreach (string tag in entity.GetTags())
            {
                foreach (eFraction fraction in Enum.GetValues(typeof(eFraction))) {
                    if (fraction.ToString().ToLower() == tag.ToLower()) {
                        return GetReputation(fraction);
                    }
                }                
            }
            return max_reputation_value;
        }

        /// <summary>
        /// Same tag match as GetReputation(GameEntity), but returns the lower-case faction name, or
        /// null when no tag matches.
        /// </summary>
        public string GetFractionName(GameEntity entity) {
            foreach (string tag in entity.GetTags())
            {
                foreach (eFraction fraction in Enum.GetValues(typeof(eFraction))) {
                    if (fraction.ToString().ToLower() == tag.ToLower()) {
                        return fraction.ToString().ToLower();
                    }
                }                
            }
            return null;
        }

        public int GetReputation(string fraction) {
            eFraction fractionType = (eFraction)Enum.Parse(typeof(eFraction), fraction, true);
            return GetReputation(fractionType);
        }

        public int GetReputation(eFraction fraction)
        {
            return reputation[(int)fraction];
        }

        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld) {
            base.Serialize(directory, data, dtWorld);
            // The dictionary is stored under "fractions", the key Deserialize reads back as
            // Dictionary<int, int>.
            data["fractions"] = reputation;
        }

        /// <summary>
        /// The constructor first fills zeros, and then the saved dictionary replaces them.
        /// </summary>
        public static ReputationService Deserialize(string directory, Hashtable data, Hashtable dtWorld) {
            ReputationService service = new ReputationService();
            service.reputation = data["fractions"] as Dictionary<int, int>;
            return service;
        }
    }
}
