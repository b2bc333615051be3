using System;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Effects;

// An effect on an entity whose class the table "entityEffects" names ("assembly"; DamageEffectService.CreateEffect).
// It is a damage effect like the others: a DamageEffectProcessor runs it, its values come from its section of
// "damageeffects" (timeout, tags, ...), and `damageType`/`damageSubType` (comma lists, empty for all) choose the
// damage it works on.
public abstract class EntityEffect : DamageEffect
{
    protected EntityEffect(string name) : base(name)
    {
    }

    protected GameEntity Carrier
    {
        get { return effectProcessor.Entity; }
    }

    /// <summary>
    /// Types must match exactly, case and spaces included; subtypes are trimmed and compared with
    /// the subtype's name ignoring case. An empty list passes every damage.
    /// </summary>
    protected bool Applies(Damage damage)
    {
        string[] types = GetString("damageType", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        string[] subTypes = GetString("damageSubType", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        return (types.Length == 0 || Array.IndexOf(types, damage.damageType) >= 0)
            && (subTypes.Length == 0 || Array.Exists(subTypes, s => string.Equals(s.Trim(), damage.damageSubType.ToString(), StringComparison.OrdinalIgnoreCase)));
    }
}
