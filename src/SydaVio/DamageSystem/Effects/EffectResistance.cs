/*
 * Adds resistance to incoming damage before it is received, when the damage passes every
 * configured filter: subtype, damage type, attacker within a sector, and weapon tag. Regardless of
 * those filters, it switches off the hang effects listed under effects. It also force-enables each
 * listed passEffect that the damage carries but has disabled.
 */
using SydaVio.Components;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Player;
using SydaVio.Helpers;
using SydaVio.Services;
using UnityEngine;
namespace SydaVio.DamageSystem.Effects
{
    public class EffectResistance : DamageEffect
    {
        public EffectResistance(string name) : base(name)
        {
        }

        public override void PassPreReceive(Damage damage)
        {
            base.PassPreReceive(damage);

            string[] sub = GetString("damageSubType", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            // An empty damageSubType list matches every subtype; otherwise the names are parsed
            // case-insensitively into eDamageSubType, and an unknown name throws.
            bool applyResist = sub.Length == 0;
            bool attackResist = true;
            float sector = GetFloat("sector", 180);


            // The sector defaults to 180; an attacker that fails this check blocks the resistance
            // even when all other filters match.
            if (!HitHelper.CheckHitEntity(damage.parentBlock.GetTargetEntity(), damage.parentBlock.GetSourceEntity(), sector, -1, 10))
            {
                attackResist = false;
            }


            foreach (string damageSubType in sub)
            {
                if ((Damage.eDamageSubType)System.Enum.Parse(typeof(Damage.eDamageSubType), damageSubType, true) == damage.damageSubType)
                {
                    applyResist = true;
                    break;
                }
            }



            string[] damageTypes = GetString("damageType", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            bool applyToType = damageTypes.Length == 0;

            foreach (string dt in damageTypes)
            {
                if (dt == damage.damageType)
                {
                    applyToType = true;
                    break;
                }
            }

            string[] weaponTypes = GetString("weaponType", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            // An empty weaponType list matches any source; a non-empty list with no source weapon
            // leaves this false, so no resistance is added.
            bool applyToWeapon = weaponTypes.Length == 0;

            if (weaponTypes.Length > 0 && damage.parentBlock.GetSourceWeapon() != null)
            {
                Weapon weapon = damage.parentBlock.GetSourceWeapon();
                string[] tags = weapon.GetTags();

                // Tags compare case-insensitively, and both loops stop at the first match.
                for (int i = 0; i < weaponTypes.Length && !applyToWeapon; i++)
                {
                    for (int j = 0; j < tags.Length && !applyToWeapon; j++)
                    {
                        if (string.Equals(weaponTypes[i], tags[j], System.StringComparison.OrdinalIgnoreCase))
                        {
                            applyToWeapon = true;
                        }
                    }
                }
            }

            if (applyResist && applyToType && attackResist && applyToWeapon)
            {
                MechMakerComponent component = effectProcessor.GetComponent<MechMakerComponent>();

                if (component != null)
                {
                    float f = GetFloat("resistance", 0);
                    // Example: a config resistance of 0.2 plus a MechMakerComponent sum of 0.1 for
                    // name_resistance, plus a perk value of 0.05 on a CharacterEntity, adds 0.35
                    // to damage.resistance.
                    f += component.GetConfigSumFloatValue(name + "_resistance");

                    damage.resistance += f;
                }
                else
                {
                    damage.resistance += GetFloatSelf("resistance", 0);
                }

                if (effectProcessor.Entity is CharacterEntity)
                {
                    damage.resistance += GameController.Service<GlobalPerkService>().GetFloatValue(name + "_resistance", 0);
                }
            }

            // Runs whether or not resistance was applied above.
            string[] effects = GetString("effects", "").Split(new char[] { ',' });

            foreach (string effectName in effects)
            {
                damage.ToggleHangEffect(effectName, false);
            }

            string[] passEffects = GetString("passEffects", "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (string passEffect in passEffects)
            {
                // Only effects that are both present on the damage and currently disabled are
                // force-enabled.
                if (damage.IsContainHangEffect(passEffect) && damage.IsEffectDisabled(passEffect))
                {
                    damage.AddForceEnabled(passEffect);
                }
            }
        }
    }
}
