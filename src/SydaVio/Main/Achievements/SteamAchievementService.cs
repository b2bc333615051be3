/*
 * XML-serialized list of achievement counters that unlocks achievements as counters complete.
 * Construct and Deserialize build it from the config file or from saved bytes. OnServiceStart
 * attaches to ACHIEVEMENT_UPDATE, so every AchievementService counter change rechecks every
 * unfinished counter. A completed counter is skipped from then on, and its isCompleted flag
 * persists through Serialize.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using SydaVio.Services;
using SydaVio.Core;
using SydaVio.Helpers;
using System.Collections;
using SydaVio.Main.Services;
using UnityEngine;
using SydaVio.Main.Helpers;
using SydaVio.Achievements;

namespace SydaVio.Main.Achievements
{
    [Serializable]
    public class SteamAchievementService : BaseService
    {
        [XmlArray("counters")]
        [XmlArrayItem(typeof(SteamAchievementCounter))]
        public SteamAchievementCounter[] counters;


        /// <summary>
        /// XmlSerializer calls this parameterless constructor when building the object, so each
        /// Construct or Deserialize call runs MegaConsole.AddFunc again.
        /// </summary>
        public SteamAchievementService()
        {
            var doc = new XmlDocument();
            doc.XmlResolver = new XmlDummyResolver();
            doc.Load(PathUtils.GetPath("data/config/charactertasks/steamachievements.xml"));

            MegaConsole.AddFunc("Steam achievements", OnMegaConsoleGui);
        }

        /// <summary>
        /// Debug page listing the names of completed counters.
        /// </summary>
        public int OnMegaConsoleGui()
        {
            GUILayout.BeginVertical(GUILayout.Width(150));
            foreach (var counter in counters)
            {
                if (counter.isCompleted)
                {
                    GUILayout.Label(counter.name);
                }
            }
            GUILayout.EndVertical();

            return 0;
        }

        /// <summary>
        /// Fills counters from the counters element of the config file, as mapped by the XmlArray
        /// attributes; StreamReader throws if the file is absent.
        /// </summary>
        public static SteamAchievementService Construct()
        {
            var xmlFormat = new XmlSerializer(typeof(SteamAchievementService));
            var serializedXML = new StreamReader(PathUtils.GetPath("data/config/charactertasks/steamachievements.xml"));

            var obj = xmlFormat.Deserialize(serializedXML) as SteamAchievementService;

            serializedXML.Close();

            return obj;
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();

            GlobalEvents.AttachToEvent(AchievementService.ACHIEVEMENT_UPDATE, (name, objects) =>
            {
                UpdateCurrentCounters();
            });
        }

        public void UpdateCurrentCounters()
        {
            foreach (var c in counters)
            {
                if (!c.isCompleted)
                {
                   
                    // IsCounterCompleted may also rebase a counter whose service count dropped
                    // below its baseline.
                    if (c.IsCounterCompleted())
                    {
                        // Set before the unlock call, so the counter is not checked again whether
                        // or not unlocking succeeds; in the editor a notification card is also
                        // shown.
                        c.isCompleted = true;
                        if (Application.isEditor)
                        {
                            GameController.Service<NotificationService>().ShowCard("STEAM ACHIEVEMENT", c.name, null, null);
                        }
                        try
                        {
                            Assets.Scripts.Achievement.AchievementHelper.UnlockAchievement(c.name);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the whole object, including every isCompleted flag, as XML bytes under
        /// "steamachievements".
        /// </summary>
        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            var xmlFormat = new XmlSerializer(typeof(SteamAchievementService));
            var serializedXML = new System.IO.MemoryStream();
            xmlFormat.Serialize(serializedXML, this);

            data["steamachievements"] = serializedXML.ToArray();

            serializedXML.Close();
        }

        /// <summary>
        /// Reverses Serialize; a missing entry makes the byte[] cast null, and the MemoryStream
        /// constructor then throws ArgumentNullException.
        /// </summary>
        public static SteamAchievementService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            var xmlFormat = new XmlSerializer(typeof(SteamAchievementService));
            var serializedXML = new MemoryStream(data["steamachievements"] as byte[]);

            var obj = xmlFormat.Deserialize(serializedXML) as SteamAchievementService;

            serializedXML.Close();

            return obj;
        }
    }
}
