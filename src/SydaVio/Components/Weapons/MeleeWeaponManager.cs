/*
 * A WeaponManager subclass with only an empty constructor.
 */
using SydaVio.Components;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Components.Weapons {
    public class MeleeWeaponManager : WeaponManager {
        public MeleeWeaponManager() {}
    }
}
