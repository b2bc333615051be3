/*
 * Wraps a parsed IniData and reads typed values by section and key; each reader falls back to the
 * caller's default when the section, the key or a parsable value is missing. Numbers parse with
 * the invariant culture. Arrays are read from consecutive key_N entries up to the first gap.
 * Colors come either from such an integer array or from one string in comma or hex form.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IniParser.Model;
using UnityEngine;

namespace SydaVio
{
    // One INI table. Numbers use the invariant culture; an array "key" is stored as key_0, key_1, ...
    public class IniDataAcessor
    {
        private IniData m_Data;

        public IniDataAcessor(IniData data)
        {
            // A null IniData becomes an empty one, so every lookup simply misses.
            m_Data = data ?? new IniData();
        }

        public bool HaveSection(string section)
        {
            return section != null && m_Data.Sections.ContainsSection(section);
        }

        public bool IsKeyExists(string section, string key)
        {
            return HaveSection(section) && key != null && m_Data[section].ContainsKey(key);
        }

        public IEnumerable<string> GetSectionNames()
        {
            return m_Data.Sections.Select(x => x.SectionName);
        }

        public string[] SectionNamesToArray()
        {
            return GetSectionNames().ToArray();
        }

        public string[] GetAllSectionKeys(string section)
        {
            return HaveSection(section) ? m_Data[section].Select(x => x.KeyName).ToArray() : null;
        }

        public string GetString(string section, string key, string defaultValue = "")
        {
            // A key that exists but holds a null value also gives the default.
            return IsKeyExists(section, key) ? m_Data[section][key] ?? defaultValue : defaultValue;
        }

        public int GetInt(string section, string key, int defaultValue = 0)
        {
            // The null default makes a missing key fail to parse, so it yields defaultValue as
            // well; "1.5" is not an integer and yields it too.
            return ParseInt(GetString(section, key, null), defaultValue);
        }

        public float GetFloat(string section, string key, float defaultValue = 0f)
        {
            return ParseFloat(GetString(section, key, null), defaultValue);
        }

        public double GetDouble(string section, string key, double defaultValue = 0)
        {
            double v;
            return double.TryParse(GetString(section, key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        // true/false (any case), 1/0 or yes/no; anything else gives the default.
        public bool GetBool(string section, string key, bool defaultValue = false)
        {
            // Surrounding spaces are trimmed, so " Yes " reads as true; a missing key becomes an
            // empty string and takes the default.
            switch ((GetString(section, key, null) ?? "").Trim().ToLowerInvariant())
            {
                case "true": case "1": case "yes": return true;
                case "false": case "0": case "no": return false;
                default: return defaultValue;
            }
        }

        // The array key_0..key_2[,key_3] of 0..255 integers (as EntityConfig.GetColor reads it), or else one string under key.
        public Color GetColor(string section, string key, Color defaultValue)
        {
            var c = GetIntArray(section, key);
            // Fewer than three entries fall through to a single string; with exactly three, alpha
            // is 1, so 255,128,0 gives (1, 0.502, 0).
            if (c.Length >= 3)
                return new Color(c[0] / 255f, c[1] / 255f, c[2] / 255f, c.Length > 3 ? c[3] / 255f : 1f);
            return GetOneStringColor(section, key, defaultValue);
        }

        public Color GetOneStringColor(string section, string key, Color defaultValue)
        {
            return ParseColor(GetString(section, key, null), defaultValue);
        }

        public string[] GetStringArray(string section, string key)
        {
            var list = new List<string>();
            // Reading stops at the first missing index, so key_0, key_1, key_3 yields two values
            // and a missing key_0 yields an empty array.
            while (IsKeyExists(section, key + "_" + list.Count))
                list.Add(GetString(section, key + "_" + list.Count, ""));
            return list.ToArray();
        }

        public int[] GetIntArray(string section, string key)
        {
            // Entries that don't parse become 0 rather than being skipped, so each value keeps its
            // index.
            return GetStringArray(section, key).Select(x => ParseInt(x, 0)).ToArray();
        }

        public float[] GetFloatArray(string section, string key)
        {
            return GetStringArray(section, key).Select(x => ParseFloat(x, 0f)).ToArray();
        }

        public Color[] GetOneStringColorArray(string section, string key)
        {
            return GetStringArray(section, key).Select(x => ParseColor(x, Color.white)).ToArray();
        }

        private static int ParseInt(string value, int defaultValue)
        {
            int v;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        private static float ParseFloat(string value, float defaultValue)
        {
            float v;
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        // "r,g,b[,a]": integers 0..255, or 0..1 when a component has a decimal point; or hex "#RRGGBB[AA]".
        private static Color ParseColor(string value, Color defaultValue)
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            value = value.Trim();
            uint hex;
            if (value.StartsWith("#"))
            {
                var h = value.Substring(1);
                // Only 6 or 8 hex digits are accepted; any other length gives the default.
                if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex))
                    return defaultValue;
                if (h.Length == 6)
                    hex = (hex << 8) | 0xFF;
                return new Color((hex >> 24) / 255f, ((hex >> 16) & 0xFF) / 255f, ((hex >> 8) & 0xFF) / 255f, (hex & 0xFF) / 255f);
            }
            // Commas, semicolons and spaces all separate parts, and empty parts are dropped, so
            // "255, 128, 0" has three parts.
            var parts = value.Split(new[] { ',', ';', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3)
                return defaultValue;
            // A decimal point in any part puts every part on the 0..1 scale: "1,0.5,0" gives (1,
            // 0.5, 0), while "255,128,0" is divided by 255.
            float scale = parts.Any(x => x.Contains(".")) ? 1f : 255f;
            // Alpha starts at the scale, so a missing fourth part divides to 1; parts past the
            // fourth are ignored.
            var c = new float[] { 0, 0, 0, scale };
            for (int i = 0; i < parts.Length && i < 4; i++)
                if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out c[i]))
                    return defaultValue;
            return new Color(c[0] / scale, c[1] / scale, c[2] / scale, c[3] / scale);
        }
    }
}
