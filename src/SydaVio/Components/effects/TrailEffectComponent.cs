/*
 * Attaches and detaches weapon trail effects in response to trail events. The event string is a
 * key into the current weapon's config, and that value names an effect in the entity's "fxBank".
 * Begin attaches the effect to this object and end detaches the same name.
 */
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Main.Services;
using UnityEngine;

namespace SydaVio.Components.effects
{
    public class TrailEffectComponent : BaseComponent
    {
        private WeaponManager weaponManager;

        public override void Awake()
        {
            base.Awake();
            this.weaponManager = this.GetComponent<WeaponManager>();
        }

        public void OnTrailEventBegin(string data)
        {
            Weapon weapon = this.weaponManager.GetCurrent();
            string fxName = weapon.config.GetString(data, "");

            GameController.Service<FXService>().AttachEffects(gameObject, this.Entity.config.GetString("fxBank", ""), new string[] { fxName });
        }

        public void OnTrailEventEnd(string data)
        {
            Weapon weapon = this.weaponManager.GetCurrent();
            // End reads the current weapon again, so a weapon switch between begin and end looks
            // up the name on the new weapon.
            string fxName = weapon.config.GetString(data, "");

            GameController.Service<FXService>().DeattachEffects(gameObject, this.Entity.config.GetString("fxBank", ""), new string[] { fxName });
        }
    }
}
