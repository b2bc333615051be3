/*
 * A melee weapon that adds nothing of its own and passes both constructor forms, with or without a
 * data table, straight to Weapon.
 */
using System.Collections;
using SydaVio.Extensions;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Components.Weapons {
    public class MeleeWeapon : Weapon {
        public MeleeWeapon(Helpers.XmlSectionAccessor config, GameEntity entity) : base(config, entity) {}
        public MeleeWeapon(Helpers.XmlSectionAccessor config, GameEntity entity, Hashtable data) : base(config, entity, data) {}
    }
}
