using System;
using System.Collections.Generic;
using System.IO;
using IniParser;
using SydaVio;
using UnityEngine;

// The game's INI tables: one table per *.ini file of the config folder, named after the file.
public class ConfigDatabase
{
    public delegate void DatabaseReload();

    public static ConfigDatabase instance;

    public event DatabaseReload OnDatabaseReloaded;

    /// <summary>
    /// Table names ignore case; section cache keys do not.
    /// </summary>
    private Dictionary<string, IniDataAcessor> m_Tables = new Dictionary<string, IniDataAcessor>(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, IniSectionAccessor> m_Sections = new Dictionary<string, IniSectionAccessor>();

    public ConfigDatabase()
    {
        // The newest instance becomes the shared one.
        instance = this;
    }

    public void LoadDatabase(string path)
    {
        var dir = PathUtils.GetPath(path);
        if (!Directory.Exists(dir))
        {
            Debug.LogWarning("Config folder not found: " + dir);
            return;
        }
        var parser = new FileIniDataParser();
        // A later duplicate key overrides an earlier one, and repeated sections are accepted
        // instead of failing the parse.
        parser.Parser.Configuration.AllowDuplicateKeys = true;
        parser.Parser.Configuration.OverrideDuplicateKeys = true;
        parser.Parser.Configuration.AllowDuplicateSections = true;
        foreach (var file in Directory.GetFiles(dir, "*.ini"))
            m_Tables[Path.GetFileNameWithoutExtension(file)] = new IniDataAcessor(parser.ReadFile(file));
    }

    public void ReloadDatabase(string path)
    {
        // Sections are cleared too, since their accessors wrap the old tables.
        m_Tables.Clear();
        m_Sections.Clear();
        LoadDatabase(path);
        if (OnDatabaseReloaded != null)
            OnDatabaseReloaded();
    }

    public IniDataAcessor GetTable(string table)
    {
        IniDataAcessor data;
        if (!m_Tables.TryGetValue(table, out data))
        {
            if (!string.IsNullOrEmpty(table))
                Debug.LogWarning("Config table not found: " + table);
            // A missing table is stored empty, so it warns only once.
            m_Tables[table] = data = new IniDataAcessor(null);
        }
        return data;
    }

    public bool HaveSection(string table, string section)
    {
        return GetTable(table).HaveSection(section);
    }

    // A missing section reads as an empty one (IsEmpty): the game asks for sections that its data need not have
    // (the item "" of an empty inventory slot, a mech detail of a sub-type not chosen yet).
    public IniSectionAccessor GetSection(string table, string section)
    {
        IniSectionAccessor accessor;
        // Accessors are cached per "table/section", so each pair is built once until a reload.
        var key = table + "/" + section;
        if (m_Sections.TryGetValue(key, out accessor))
            return accessor;
        return m_Sections[key] = new IniSectionAccessor(GetTable(table), section);
    }
}
