// One section of an INI table (ConfigDatabase); a layer of EntityConfig.
using SydaVio;
using UnityEngine;

/// <summary>
/// Holds only the table and the section name and forwards every read to the table with that
/// section, so values are looked up at each call and never copied here.
/// </summary>
public class IniSectionAccessor : IStringStorage
{
    private IniDataAcessor m_Data;
    private string m_Section;

    public IniSectionAccessor(IniDataAcessor data, string section)
    {
        m_Data = data;
        m_Section = section;
    }

    /// <summary>
    /// A section absent from its table reads as empty, because GetKeys turns the missing key list
    /// into a zero-length array.
    /// </summary>
    public bool IsEmpty()
    {
        return GetKeys().Length == 0;
    }

    public string[] GetKeys()
    {
        // A null key list, which is the section-missing case, becomes an empty array, so callers
        // can loop over the result without a null check.
        return m_Data.GetAllSectionKeys(m_Section) ?? new string[0];
    }

    public bool IsKeyExists(string key)
    {
        return m_Data.IsKeyExists(m_Section, key);
    }

    public string GetString(string key, string defaultValue = "")
    {
        return m_Data.GetString(m_Section, key, defaultValue);
    }

    public int GetInt(string key, int defaultValue = 0)
    {
        return m_Data.GetInt(m_Section, key, defaultValue);
    }

    public float GetFloat(string key, float defaultValue = 0f)
    {
        return m_Data.GetFloat(m_Section, key, defaultValue);
    }

    public bool GetBool(string key, bool defaultValue = false)
    {
        return m_Data.GetBool(m_Section, key, defaultValue);
    }

    public Color GetColor(string key, Color defaultValue)
    {
        return m_Data.GetColor(m_Section, key, defaultValue);
    }

    public Color GetOneStringColor(string key, Color defaultValue)
    {
        return m_Data.GetOneStringColor(m_Section, key, defaultValue);
    }

    /// <summary>
    /// Unlike GetKeys, the array getters apply no empty-array fallback; the result is whatever the
    /// table returns for that section and key.
    /// </summary>
    public string[] GetStringArray(string key)
    {
        return m_Data.GetStringArray(m_Section, key);
    }

    public int[] GetIntArray(string key)
    {
        return m_Data.GetIntArray(m_Section, key);
    }

    public float[] GetFloatArray(string key)
    {
        return m_Data.GetFloatArray(m_Section, key);
    }
}
