/*
 * Carries one hit's damage between attacker and target. The constructor records the starting and
 * current damage, the type, class, flags, weapon name and effect list, and AddEffect appends
 * further effects. The entity and weapon references are marked NonSerialized, so a serialized copy
 * keeps only the numbers, strings and collections.
 */
using System;
using System.Collections.Generic;


[Serializable]
public struct DamageData
{
    [NonSerialized]
    public GameEntity source;
    [NonSerialized]
    public GameEntity target;
    [NonSerialized]
    public SydaVio.Components.Weapons.Weapon weaponInstance;

    public float StartDamageValue;
    public float DamageValue;
    public List<String> effects; // эффекты которые добавляются целям заклинанием
    public Int32 DamageClass;
    public Dictionary<string, string> Parameters;
    public Boolean IsSpell;
    public string Weapon;
    private Int32 SourceInfo;
    public int Rage;
    public string DamageType;
    /// <summary>
    /// Both damage fields start at the given damage, so later changes to DamageValue can be
    /// compared with StartDamageValue. The source must not be null, because its GUID is read here.
    /// The effects array is copied into a new list, so later changes to the caller's array do not
    /// reach it.
    /// </summary>
    public DamageData(bool first, GameEntity source, float damage, string DamageType, String[] effects = null, Int32 damageClass = 0, Boolean isSpell = false, String weapon = null, Int32 targetInfo = 0, Int32 sourceInfo = 0, int rage = 0)
    {
        this.first = first;
        this.source = source;
        this.DamageClass = damageClass;
        this.StartDamageValue = this.DamageValue = damage;
        this.target = null;
        this.IsSpell = isSpell;
        this.Weapon = weapon;
        this.targetInfo = targetInfo;
        this.weaponInstance = null;
        this.SourceInfo = sourceInfo;
        this.sourceGUID = source.GUID;
        this.targetGUID = "";
        this.Rage = rage;
        this.spellName = "";
        this.DamageType = DamageType;

        this.effects = effects != null ? new List<string>( effects ) : new List<string>();
        this.Parameters = new Dictionary<string, string>();
    }

    public void AddEffect(string effect)
    {
        this.effects.Add(effect);
    }

    public override String ToString()
    {
        // Reads source.name, so a source is needed. A null target is concatenated as empty text,
        // and the damage is printed with invariant culture.
        return "source: " + source.name + " target: " + target + " damage: " + this.DamageValue.ToString(System.Globalization.CultureInfo.InvariantCulture) + " damage class: " + this.DamageClass;
    }
    internal void DebugPrint()
    {
        UnityEngine.Debug.Log("DamageData.StartDamageValue=" + this.StartDamageValue);
        UnityEngine.Debug.Log("DamageData.DamageValue=" + this.DamageValue);
    }

    internal string DebugString()
    {
        return string.Format("start_damage_value={0} damage_value={1} rage={2}", StartDamageValue, DamageValue, Rage);
    }

    public bool first;
    private Int32 targetInfo;

    private string sourceGUID;
    private string targetGUID;
    
    public string spellName;
}
