/*
 * Accumulates per-key totals of time, memory and call counts reported through Record, and shows
 * them as sorted text tables on a "GProfile" debug console page. Record cuts each entity and
 * component type name down to its last dot-separated segment, so callers with the same short names
 * share one row. While a toggle is on, the console GUI rebuilds the report from the current totals
 * on every draw. Nothing is ever cleared.
 */
using UnityEngine;
using SydaVio.Services;
using SydaVio.Core;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SydaVio.Main.Helpers;
using SydaVio.Helpers;
using SydaVio.WorldGenerator.Containers;

namespace SydaVio.Services
{
    /// <summary>
    /// Игровой профайлер
    /// </summary>
    public class GProfileService : BaseService
    {
        /// <summary>
        /// The three dictionaries always share the same keys, because Record adds a key to all of
        /// them together. The report builders rely on this when they divide by callData.
        /// </summary>
        private Dictionary<string, float> timeData = new Dictionary<string,float>();
        private Dictionary<string, float> memData = new Dictionary<string, float>();
        private Dictionary<string, float> callData = new Dictionary<string, float>();

        /// <summary>
        /// Holds the last built report text, which stays on screen after both toggles are turned
        /// off. When both toggles are on, the memory report overwrites the time report in the same
        /// pass, so only the memory table is shown.
        /// </summary>
        private string report = "";

        private bool timeToggle = false;
        private bool memToggle = false;

        public GProfileService()
        {
            
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();
            // Registers the draw and init callbacks with the debug console under the name
            // "GProfile".
            MegaConsole.AddFunc("GProfile", GuiMegaConsole, InitMegaconsole);
        }

        int InitMegaconsole()
        {
            return 0;
        }
        private int GuiMegaConsole()
        {
            GUILayout.BeginVertical(GUILayout.Width(850));

            timeToggle = GUILayout.Toggle(timeToggle, "Time");
            if (timeToggle)
            {
                report = BuildTimeReport();
            }
            memToggle = GUILayout.Toggle(memToggle, "Memory");
            if (memToggle) {
                report = BuildMemReport();
            }

            GUILayout.Label(report);

            GUILayout.EndVertical();

            return 0;
        }

        /// <summary>
        /// Запись в профайлер
        /// </summary>
        /// <param name="entityType"></param>
        /// <param name="componentType"></param>
        /// <param name="time"></param>
        /// <param name="mem"></param>
        public void Record(string entityType, string componentType, float time, float mem)
        {
            // Example: entity "A.B.Player" and component "X.Health" give the key "Player:Health".
            // A name without dots is used whole.
            string[] entitySplitted = entityType.Split('.');
            string[] componentSplitted = componentType.Split('.');

            string key = entitySplitted[entitySplitted.Length - 1] + ":" + componentSplitted[componentSplitted.Length - 1];

            if (!callData.ContainsKey(key))
            {
                callData.Add(key, 0);
                memData.Add(key, 0);
                timeData.Add(key, 0);
            }
            callData[key] += 1;
            memData[key] += mem;
            timeData[key] += time;
        }
        /// <summary>
        /// Получить текст для отладчика с показанием грязнов по времени
        /// </summary>
        /// <returns></returns>
        public string BuildTimeReport()
        {
            StringBuilder sb = new StringBuilder();
            // Columns are padded to fixed widths of 100, 20 and 20 characters so that rows line
            // up.
            sb.AppendFormat("{0}{1}{2}\n", "name".PadRight(100), "time".PadRight(20), "avgtime".PadRight(20));

            var sortedTime = from entry in this.timeData orderby entry.Value descending select entry;

            foreach (var entry in sortedTime)
            {
                // The average is the total divided by the call count, for example 0.6 s over 3
                // calls prints 0.2s. Unlike the total, the average is not formatted to three
                // decimals.
                sb.AppendFormat("{0}{1}{2}\n", entry.Key.PadRight(100), (entry.Value.ToString("0.000") + "s").PadRight(20), ((entry.Value / callData[entry.Key]) + "s").PadRight(20));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Получить текст для отладчика с показанием по памяти
        /// </summary>
        /// <returns></returns>
        public string BuildMemReport()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}{1}{2}\n", "name".PadRight(100), "mem".PadRight(20), "avgmem".PadRight(20));

            var sortedMem = from entry in this.memData orderby entry.Value descending select entry;

            foreach (var entry in sortedMem)
            {
                // Totals are divided by 1000 and labelled kb, while the per-call average stays in
                // the raw unit and is labelled b.
                sb.AppendFormat("{0}{1}{2}\n", entry.Key.PadRight(100), ((entry.Value / 1000).ToString("0.000") + "kb").PadRight(20), ((entry.Value / callData[entry.Key]) + "b").PadRight(20));
            }
            return sb.ToString();
        }
    }
}
