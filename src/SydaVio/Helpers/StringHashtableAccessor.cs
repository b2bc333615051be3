/*
 * Reads typed settings from a Hashtable whose values are strings, or lists of strings for array
 * keys. Each getter returns its default, or an empty array, when the table is null or the key is
 * missing. Otherwise it parses the stored string. The array getters build on GetStringArray.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

namespace SydaVio.Helpers {
    
    // Предназначен для чтения Hashtable по аналогии с IniSectionAccessor
    [System.Serializable]
    public class StringHashtableAccessor:IStringStorage { 
    
        /// <summary>
        /// Held by reference, so the accessor sees later changes made to the same table.
        /// </summary>
        public Hashtable mHashtable;

        public StringHashtableAccessor(Hashtable hashtable) {
            mHashtable = hashtable;
        }
    
        public void SetHashtable(Hashtable hashtable) {
            mHashtable = hashtable;
        }
    
        public bool Has(string key) {
            if (mHashtable == null)
            {
                return false;
            }

            return mHashtable.ContainsKey(key);
        }
    
        public string GetString(string key, string defaultValue = "") {

            if (mHashtable == null)
                return defaultValue;

            if (mHashtable.ContainsKey(key)) {
                // A present key whose value is not a string makes this cast throw; the default
                // covers only missing keys.
                return (string)mHashtable[key];
            }

            return defaultValue;
        }

        public float GetFloat(string key, float defaultValue = 0) {

            if (mHashtable == null)
            {
                return defaultValue;
            }

            // Floats parse with the invariant culture, so "0.5" reads the same everywhere; the int
            // getters use the current culture.
            return mHashtable.ContainsKey(key) ? float.Parse((string)mHashtable[key], CultureInfo.InvariantCulture) : defaultValue;
        }

        public bool GetBool(string key, bool defaultValue = false) {

            if (mHashtable == null)
            {
                return defaultValue;
            }

            // bool.Parse accepts "true" or "false" in any letter case; any other text throws.
            return mHashtable.ContainsKey(key) ? bool.Parse((string)mHashtable[key]) : defaultValue;
        }
    
        public int GetInt(string key, int defaultValue = 0) {

            if (mHashtable == null)
            {
                return defaultValue;
            }

            return mHashtable.ContainsKey(key) ? int.Parse((string)mHashtable[key]) : defaultValue;
        }
    
        public string[] GetStringArray(string key)
        {

            if (mHashtable == null)
            {
                return new string[0];
            }

            if (mHashtable.ContainsKey(key))
            {   
                // A single string becomes a one-element array; any other value must be a
                // List<string>.
                if (mHashtable[key] is string) {
                    return new string[1] { mHashtable[key] as string };
                } else
                    return ((List<string>)mHashtable[key]).ToArray();
            }
            return new string[0];
        }
        /// <summary>
        /// Each element parses as a float with the invariant culture; a missing key gives an empty
        /// array, not null.
        /// </summary>
        public float[] GetFloatArray(string key)
        {
            string[] strarr = GetStringArray(key);
            if (strarr == null || strarr.Length == 0)
            {
                return new float[0];
            }
            else
            {
                float[] arr = new float[strarr.Length];
                for (int i = 0; i < strarr.Length; i++)
                {
                    arr[i] = float.Parse( strarr[i], CultureInfo.InvariantCulture);
                }
                return arr;
            }
        }
        public int[] GetIntArray(string key)
        {

            string[] strarr = GetStringArray(key);
            if (strarr == null || strarr.Length == 0)
            {
                return new int[0];
            }
            else
            {
                int[] arr = new int[strarr.Length];
                for (int i = 0; i < strarr.Length; i++)
                {
                    arr[i] = int.Parse( strarr[i]);
                }
                return arr;
            }
        }

        /// <summary>
        /// Same result as Has.
        /// </summary>
        public bool IsKeyExists(string key)
        {
            return Has(key);
        }
    }
}
