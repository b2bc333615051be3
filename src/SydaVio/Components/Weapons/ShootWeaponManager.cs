/*
 * Persists the current weapon of the shooting slot. Saving stores its name and data table under
 * keys with the Shoot suffix, and loading rebuilds the weapon through SetWeapon with that table.
 * Neither override calls the base, so this component neither writes nor reads the base class keys.
 */
using System.Collections;
using SydaVio.Helpers;
using UnityEngine;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Services;
using SydaVio.Entities.Player;
using SydaVio.Main.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Components.Character;
using SydaVio.Extensions;
using Hashtable = System.Collections.Hashtable;
using SydaVio.Main.Helpers;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Effects;

namespace SydaVio.Components.Weapons
{
	public class ShootWeaponManager : WeaponManager
	{
        public override void OnSave(SpaceStorage storage)
        {
            if (GetCurrent() != null)
            {
                storage.SetString("currentWeaponShoot", GetCurrent().Name);
                storage.SetObject("currentWeaponDataShoot", GetCurrent().data);
            }
        }

        public override void OnLoad(SpaceStorage storage)
        {
            string tempWeapon = storage.GetString("currentWeaponShoot", "");
            if (!string.IsNullOrEmpty(tempWeapon))
            {
                SetWeapon(tempWeapon, (Hashtable)(storage.GetObject("currentWeaponDataShoot")));
            }
        }
    }
}
