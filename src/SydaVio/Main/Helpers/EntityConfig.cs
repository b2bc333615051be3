/*
 * Resolves typed configuration values for an entity from two sources. A mutable internal Hashtable
 * is checked first, and a stack of IStringStorage layers follows, where the most recently added
 * layer takes priority. Values resolved from layers are cached per type until the layer stack
 * changes, while Set writes go to the internal data and are mirrored in m_SettedValues. Numeric
 * strings of the form "min-max" yield a random value in that range, and array getters read
 * numbered keys key_0, key_1 and onward.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace SydaVio.Main.Helpers
{
	public class EntityConfig
	{
		/// <summary>
		/// Index 0 holds the newest layer; getters walk from the last index down to 0, so index 0
		/// is applied last and wins.
		/// </summary>
		private List<IStringStorage> m_Layers;
		/// <summary>
		/// These caches hold only layer results, including rolled "min-max" values, so a layer
		/// range is rolled once and then reused until ClearCache runs.
		/// </summary>
		private Dictionary<string, float> m_FloatCache = new Dictionary<string, float>();
		private Dictionary<string, int> m_IntCache = new Dictionary<string, int>();
		private Dictionary<string, string> m_StringCache = new Dictionary<string, string>();
		private Dictionary<string, bool> m_BoolCache = new Dictionary<string, bool>();

		/// <summary>
		/// Entries here override layers and bypass the caches, so a range string stored here is
		/// rolled again on every call.
		/// </summary>
		public Hashtable m_InternalData;
		public Hashtable m_SettedValues;
		public string table;
		public string section;

		/// <summary>
		/// Arguments that are not IStringStorage are ignored; each storage goes through AddLayer,
		/// so the last argument ends up with the highest priority.
		/// </summary>
		public EntityConfig(string table, string section, Hashtable internalData = null, params object[] args)
		{
			this.table = table;
			this.section = section;
			this.m_InternalData = internalData;
			m_Layers = new List<IStringStorage>();
			m_SettedValues = new Hashtable();

			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] is IStringStorage)
				{
					AddLayer(args[i] as IStringStorage);
				}
			}
		}

		/// <summary>
		/// m_SettedValues becomes the passed table itself, and its entries are written into
		/// m_InternalData, which must not be null. With copy set, every internal entry is also
		/// written back into the caller's table.
		/// </summary>
		public void AddSettedValues(Hashtable data, bool copy = false)
		{
			m_SettedValues = data;

			foreach (DictionaryEntry item in data)
			{
				m_InternalData[item.Key] = item.Value;
			}

			if (copy)
			{
				foreach (DictionaryEntry item in m_InternalData)
				{
					m_SettedValues[item.Key] = item.Value;
				}
			}
		}

		public void SetInternalData(Hashtable internalData)
		{
			m_InternalData = internalData;
		}

		/// <summary>
		/// Inserting at index 0 gives the new layer top priority; the caches are cleared because
		/// values resolved earlier may now differ.
		/// </summary>
		public void AddLayer(IStringStorage storage)
		{
			m_Layers.Insert(0, storage);

			ClearCache();
		}

		public void ClearCache()
		{
			m_FloatCache.Clear();
			m_BoolCache.Clear();
			m_StringCache.Clear();
			m_IntCache.Clear();
		}

		/// <summary>
		/// Removes the most recently added layer; on an empty stack, List.RemoveAt throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void RemoveTopLayer()
		{
			m_Layers.RemoveAt(0);

			ClearCache();
		}

		public void Set<T>(string key, T value)
		{
			if (m_InternalData == null)
			{
				Debug.LogWarning("Try setting config value without internal data.");

				return;
			}

			// Both tables stay in step, and since internal data is read before the caches, a new
			// value takes effect without clearing them.
			if (m_InternalData.ContainsKey(key))
			{
				m_SettedValues[key] = value;
				m_InternalData[key] = value;
			}
			else
			{
				m_SettedValues.Add(key, value);
				m_InternalData.Add(key, value);
			}
		}

		public bool IsKeyExists(string key)
		{
			if (m_InternalData != null && m_InternalData.ContainsKey(key))
			{
				return true;
			}

			for (int i = 0 ; i < m_Layers.Count ; i++)
			{
				if (m_Layers[i].IsKeyExists(key))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A null entry in internal data falls through to the layers. Each layer receives the
		/// previous result as its default, so a layer without the key passes that result along.
		/// </summary>
		internal string GetString(string key, string defaultValue = "")
		{
			if (m_InternalData != null && m_InternalData.ContainsKey(key))
			{
				if (m_InternalData[key] != null)
				{
					return m_InternalData[key].ToString();
				}
			}

			if (m_StringCache.ContainsKey(key))
			{
				return m_StringCache[key];
			}

			var value = defaultValue;

			for (int i = m_Layers.Count - 1; i >= 0; i--)
			{
				value = m_Layers[i].GetString(key, value);
			}

			// The resolved value, even when it is the default, is cached, so a later call with a
			// different default returns this first result.
			m_StringCache.Add(key, value);
			
			return value;
		}

		internal string[] GetStringArray(string key)
		{
			string[] result = new string[0];
			int count = 0;

			// Probing stops at the first missing index: key_0, key_1 and key_3 give an array of
			// length 2.
			for (int i = 0; i < 99; i++)
            {
				if (!IsKeyExists(key + "_" + i))
				{
					count = i;
					break;
				}
			}

			if (count > 0)
			{
				result = new string[count];

				for (int i = 0; i < count; i++)
				{
					result[i] = GetString(key + "_" + i, "");
				}

				return result;
			}

			return result;
		}

		internal float GetFloat(string key, float defaultValue = 0f)
		{
			if (m_InternalData != null && m_InternalData.ContainsKey(key))
			{
				var source = m_InternalData[key] as string;

				if (!string.IsNullOrEmpty(source))
				{
					return GetRandomFloat(source, defaultValue);
				}
				else
				{
					var numValue = defaultValue;

					try
					{
						// Non-string entries are unboxed, which throws unless the boxed value is
						// exactly a float (a boxed int or double fails); the error is logged and
						// the default returned.
						numValue = (float)m_InternalData[key];
					}
					catch (System.Exception ex)
					{
						Debug.Log(ex.Message);
					}

					return numValue;
				}	
			}

			if (m_FloatCache.ContainsKey(key))
			{
				return m_FloatCache[key];
			}

			var value = defaultValue;

			for (int i = m_Layers.Count - 1; i >= 0; i--)
			{
				// Empty or missing layer strings are skipped, so the last non-empty layer string
				// decides the value.
				var str = m_Layers[i].GetString(key, null);

				if (!string.IsNullOrEmpty(str))
				value = GetRandomFloat(str, defaultValue);
			}

			m_FloatCache.Add(key, value);

			return value;
		}

		/// <summary>
		/// The split is only used to count parts; a single part parses the whole string, so "-3"
		/// gives -3. "2-5" gives a random value in [2, 5]. A part that fails to parse becomes 0,
		/// not defaultValue, because TryParse writes 0 on failure.
		/// </summary>
		private float GetRandomFloat(string value, float defaultValue)
		{
			var tempArray = value.Split(new char[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries);

			if (tempArray.Length == 1)
			{
				float numVal = defaultValue;

				float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out numVal);

				return numVal;
			}
			else if (tempArray.Length > 1)
			{
				float numMinVal = defaultValue;
				float numMaxVal = defaultValue;

				float.TryParse(tempArray[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out numMinVal);
				float.TryParse(tempArray[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out numMaxVal);

				return Random.Range(numMinVal, numMaxVal);
			}

			return defaultValue;
		}

		/// <summary>
		/// Unity's integer Random.Range excludes the maximum, so "1-3" yields 1 or 2; int.TryParse
		/// uses the current culture here.
		/// </summary>
		private int GetRandomInt(string value, int defaultValue)
		{
			var tempArray = value.Split(new char[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries);

			if (tempArray.Length == 1)
			{
				int numVal = defaultValue;

				int.TryParse(value, out numVal);

				return numVal;
			}
			else if (tempArray.Length > 1)
			{
				int numMinVal = defaultValue;
				int numMaxVal = defaultValue;

				int.TryParse(tempArray[0], out numMinVal);
				int.TryParse(tempArray[1], out numMaxVal);

				return Random.Range(numMinVal, numMaxVal);
			}

			return defaultValue;
		}

		internal float[] GetFloatArray(string key)
		{
			float[] result = new float[0];
			int count = 0;

			for (int i = 0 ; i < 99 ; i++)
            {
				if (!IsKeyExists(key + "_" + i))
				{
					count = i;
					break;
				}
			}

			if (count > 0)
			{
				result = new float[count];

				for (int i = 0 ; i < count ; i++)
				{
					result[i] = GetFloat(key + "_" + i, 0f);
				}

				return result;
			}

			return result;
		}

		internal int GetInt(string key, int defaultValue = 0)
		{
			if (m_InternalData != null && m_InternalData.ContainsKey(key))
			{
				var source = m_InternalData[key] as string;

				if (!string.IsNullOrEmpty(source))
				{
					return GetRandomInt(source, defaultValue);
				}
				else
				{
					var numValue = defaultValue;

					try
					{
						// Unboxing succeeds only for a boxed int; other types are logged and the
						// default returned.
						numValue = (int)m_InternalData[key];
					}
					catch (System.Exception ex)
					{
						Debug.Log(ex.Message);
					}

					return numValue;
				}
			}

			if (m_IntCache.ContainsKey(key))
			{
				return m_IntCache[key];
			}

			var value = defaultValue;

			for (int i = m_Layers.Count - 1 ; i >= 0 ; i--)
			{
				var str = m_Layers[i].GetString(key, null);

				if (!string.IsNullOrEmpty(str))
					value = GetRandomInt(str, defaultValue);
			}

			m_IntCache.Add(key, value);

			return value;
		}

		internal int[] GetIntArray(string key)
		{
			int[] result = new int[0];
			int count = 0;

			for (int i = 0 ; i < 99 ; i++)
            {
				if (!IsKeyExists(key + "_" + i))
				{
					count = i;
					break;
				}
			}

			if (count > 0)
			{
				result = new int[count];

				for (int i = 0 ; i < count ; i++)
				{
					result[i] = GetInt(key + "_" + i, 0);
				}

				return result;
			}

			return result;
		}

		internal bool GetBool(string key, bool defaultValue = false)
		{
			if (m_InternalData != null && m_InternalData.ContainsKey(key))
			{
				// Any entry here, even null, decides the result: only a case-insensitive "true"
				// gives true, and defaultValue is ignored.
				var val = m_InternalData[key] != null ? m_InternalData[key].ToString() : null;

				if (!string.IsNullOrEmpty(val))
				{
					val = val.ToLower();
				}

				return val == "true";
			}

			if (m_BoolCache.ContainsKey(key))
			{
				return m_BoolCache[key];
			}

			var value = defaultValue ? "true" : "false";

			for (int i = m_Layers.Count - 1 ; i >= 0 ; i--)
			{
				// Null layers are skipped, so they never affect the result.
				if (m_Layers[i] != null)
				value = m_Layers[i].GetString(key, value);
			}

			if (!string.IsNullOrEmpty(value))
			{
				value = value.ToLower();
			}

			m_BoolCache.Add(key, value == "true");

			return value == "true";
		}

		internal bool[] GetBoolArray(string key)
		{
			bool[] result = new bool[0];
			int count = 0;

			for (int i = 0 ; i < 99 ; i++)
            {
				if (!IsKeyExists(key + "_" + i))
				{
					count = i;
					break;
				}
			}

			if (count > 0)
			{
				result = new bool[count];

				for (int i = 0 ; i < count ; i++)
				{
					result[i] = GetBool(key + "_" + i, false);
				}

				return result;
			}

			return result;
		}

		/// <summary>
		/// Reads key_0 through key_2 as 0-255 integers and divides each by 255; the three-argument
		/// Color sets alpha to 1, and extra entries are ignored. For example, 255, 128, 0 gives
		/// roughly (1, 0.502, 0).
		/// </summary>
		internal Color GetColor(string key, Color defaultValue)
		{
			var numbers = GetIntArray(key);

			// If color fromat is not vlaid, just ignore it
			if (numbers == null || numbers.Length < 3)
			{
				return defaultValue;
			}
			else
			{
				return new Color(numbers[0] / 255f, numbers[1] / 255f, numbers[2] / 255f);
			}
		}
	}
}
