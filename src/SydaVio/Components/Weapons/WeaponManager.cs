/*
 * Keeps the entity's current weapon and swaps it through SetWeapon, which deactivates the old
 * weapon before creating and activating the new one. A weapon is created from the section of the
 * entity's weaponBank config named after it. The section's classPath selects the class, which is
 * loaded through CodeLoader and built with Activator. On a config reload the XML cache is cleared
 * and the current weapon is rebuilt from the same name and data table. Saving stores that name and
 * table so loading can rebuild the weapon.
 */
using UnityEngine;
using SydaVio.Main.Services;
using SydaVio.Main.Helpers;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem;
using System;
using SydaVio.Entities;
using SydaVio.Helpers;
using SydaVio.Zentevel.WorldStream.Grid;
using System.Collections;

namespace SydaVio.Components.Weapons
{
    public class WeaponManager : BaseComponent
    {
        protected Weapon _currentWeapon;
        string currentWeapon;

        public override void Awake()
        {
            base.Awake();

            // Paired with the removal in OnUnload, so the database stops calling the component
            // once it is unloaded.
            ConfigDatabase.instance.OnDatabaseReloaded += OnDatabaseReloaded;
        }

        void OnDatabaseReloaded()
        {
            // The cache is cleared first so the rebuilt weapon reads the reloaded XML. Passing the
            // old table keeps its guid and punch count.
            XmlConfigDatabase.Clear();
            SetWeapon(currentWeapon, (_currentWeapon != null) ? _currentWeapon.data : null);
        }

        public override void OnUnload()
        {
            base.OnUnload();

            ConfigDatabase.instance.OnDatabaseReloaded -= OnDatabaseReloaded;
        }

        public virtual void SetWeapon(string weaponName, Hashtable data = null)
        {
            if (_currentWeapon != null)
                _currentWeapon.OnDeactivate(gameObject.GetGameEntity());
            // An empty name only unequips.
            if (string.IsNullOrEmpty(weaponName))
            {
                _currentWeapon = null;
                currentWeapon = null;
            }
            else
            {
                // The cast picks the string overload, which reads the entity's own weaponBank; a
                // bare null would match both overloads.
                _currentWeapon = (data == null) ? LoadWeaponByName(weaponName, (string)null) : LoadWeaponByName(weaponName, data);
                currentWeapon = weaponName;
            }

            if (_currentWeapon != null)
                _currentWeapon.OnActivate(gameObject.GetGameEntity());
        }

        public virtual Weapon LoadWeaponByName(string weaponName, Hashtable data)
        {
            XmlSectionAccessor c = XmlConfigDatabase.GetConfigAccessor(gameObject.GetGameEntity().config.GetString("weaponBank", "")).GetSection(weaponName);
            var path = c.GetString("classPath", "");
            var type = CodeLoader.instance.LoadClass(path);
            return CreateWeapon(type, c, data);
        }

        public virtual Weapon LoadWeaponByName(string weaponName, string path = null)
        {
            string pathToFile = (string.IsNullOrEmpty(path)) ? gameObject.GetGameEntity().config.GetString("weaponBank", "") : path;
            var accessor = XmlConfigDatabase.GetConfigAccessor(pathToFile).GetSection(weaponName);
            var newPath = accessor.GetString("classPath", "");
            var type = CodeLoader.instance.LoadClass(newPath);
            return CreateWeapon(type, accessor, null);
        }

        private Weapon CreateWeapon(Type type, XmlSectionAccessor accessor, Hashtable data = null)
        {
            // A data table selects the three-argument constructor, otherwise the two-argument one.
            // A type that is not a Weapon yields null, which skips the speed setup and activation.
            if (type != null)
            {
                Weapon obj = null;
                if (data != null)
                {
                    obj = Activator.CreateInstance(type, new object[]
                        {
                            accessor,
                            gameObject.GetGameEntity(),
                            data
                        }) as Weapon;
                }
                else
                {
                    obj = Activator.CreateInstance(type, new object[]
                        {
                            accessor,
                            gameObject.GetGameEntity()
                        }) as Weapon;
                }

                AnimatorStateController controller = gameObject.GetComponent<AnimatorStateController>();
                if (controller != null && obj != null)
                {
                    obj.SetAnimationSpeed(controller);
                }
                return obj;
            }
            return null;
        }

        public float GetWeaponAttackDistance(string weaponName)
        {
            // Builds a whole new weapon only to read its scalar distance, which is not scaled by
            // the effector. Its constructor still broadcasts and subscribes like any other.
            var weapon = LoadWeaponByName(weaponName);
            return weapon.config.GetFloat("distance", 0);
        }

        public Weapon GetCurrent()
        {
            return _currentWeapon;
        }

        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            // Stored under the currentWeapon keys; ShootWeaponManager uses its own keys.
            if (GetCurrent() != null)
            {
                storage.SetString("currentWeapon", GetCurrent().Name);
                storage.SetObject("currentWeaponData", GetCurrent().data);
            }
        }

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            string tempWeapon = storage.GetString("currentWeapon", "");
            if (!string.IsNullOrEmpty(tempWeapon))
            {
                SetWeapon(tempWeapon, (Hashtable)(storage.GetObject("currentWeaponData")));
            }
        }
    }
}
