/*
 * Loads one language's key/text table into a static dictionary and answers lookups from it. A key
 * with no text falls back to a default given by the caller, and each missing key is logged once
 * per loaded language. Until SelectLanguage has loaded a file, every lookup gives its default.
 * Counted strings pick a plural-form suffix from the number.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace SydaVio
{
    // Strings of the selected language from data/translations/<lang>.ini: "KEY = text" lines ("\n" in a text is a line break;
    // [section] headers and lines starting with ';' or '#' are skipped). Plural forms of KEY are KEY.1, KEY.2.
    public static class TranslationsDataBase
    {
        private static string m_Language = "en";
        private static Dictionary<string, string> m_Strings = new Dictionary<string, string>();
        private static HashSet<string> m_Missing = new HashSet<string>();

        public static void SelectLanguage(string lang)
        {
            m_Language = string.IsNullOrEmpty(lang) ? "en" : lang;
            // Both tables are emptied before the file check, so a missing file leaves no strings
            // of the previous language behind.
            m_Strings.Clear();
            m_Missing.Clear();
            var file = PathUtils.GetPath("data/translations/" + m_Language + ".ini");
            if (!File.Exists(file))
            {
                Debug.LogWarning("Translation not found: " + file);
                return;
            }
            foreach (var raw in File.ReadAllLines(file, Encoding.UTF8))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                // eq <= 0 skips lines with no '=' or an empty key; the first-character tests drop
                // comments and section headers even when they contain '='.
                if (eq <= 0 || line[0] == ';' || line[0] == '#' || line[0] == '[')
                    continue;
                // A later line with the same key overwrites an earlier one.
                m_Strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
            }
        }

        public static string GetString(string key, bool silent = false)
        {
            return GetString(key, key, silent);
        }

        // A key that has no text gives defaultValue; unless silent, it is logged once.
        public static string GetString(string key, string defaultValue, bool silent = false)
        {
            string text;
            if (key != null && m_Strings.TryGetValue(key, out text))
                return text;
            if (!silent && !string.IsNullOrEmpty(key) && m_Missing.Add(key))
                Debug.LogWarning("No translation for " + key);
            return defaultValue;
        }

        public static string GetNummedString(int number, string key, string defaultValue, bool silent = false)
        {
            int form = PluralForm(number);
            string text;
            // Form 0 (singular) always uses the bare key; forms 1 and 2 try KEY.1 or KEY.2 first
            // and fall back to the bare key.
            if (form > 0 && key != null && m_Strings.TryGetValue(key + "." + form, out text))
                return text;
            return GetString(key, defaultValue, silent);
        }

        public static string GetTitlePath()
        {
            return PathUtils.GetPath("data/translations/" + m_Language + "_titles.txt");
        }

        private static int PluralForm(int n)
        {
            n = System.Math.Abs(n);
            // Other languages have two forms: 1 gives 0, and every other number, 0 included, gives
            // 1.
            if (m_Language != "ru" && m_Language != "uk" && m_Language != "be")
                return n == 1 ? 0 : 1;
            if (n % 10 == 1 && n % 100 != 11)
                return 0;
            // Examples: 21 gives 0, 23 gives 1, 12 gives 2 (12 % 100 lies in 12..14), 11 gives 2
            // and 5 gives 2.
            return n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 12 || n % 100 > 14) ? 1 : 2;
        }
    }
}
