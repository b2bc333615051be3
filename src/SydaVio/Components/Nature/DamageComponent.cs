using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Components.Nature
{
    /// <summary>
    /// Component for simple damage in timer
    /// </summary>
    public class DamageComponent : BaseComponent
    {
        /// <summary>
        /// Timeout of attack
        /// </summary>
        public float timeout = 0.0f;
        /// <summary>
        /// Damage timeout
        /// </summary>
        public float damageTimeout = 0.0f;
        /// <summary>
        /// Is attack stopped for object
        /// </summary>
        public bool isAttackStopped = false;

        /// <summary>
        /// Load entity
        /// </summary>
        /// <param name="storage">Where to load data</param>
        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);

            // Entities without a weapon manager get one with the configured default weapon, so
            // SimpleAttack has something to use.
            if (GetComponent<WeaponManager>() == null)
            {
                gameObject.AddComponent<WeaponManager>().SetWeapon(this.Entity.config.GetString("defaultWeapon"));
            }

            // A value of zero or less turns off the timed attack in OnUpdate.
            damageTimeout = Entity.config.GetFloat("damageTimeout");
            isAttackStopped = storage.GetBool("isAttackStopped", false);
        }

        /// <summary>
        /// Save entity
        /// </summary>
        /// <param name="storage">Where to save data</param>
        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            storage.SetBool("isAttackStopped", isAttackStopped);
        }

        /// <summary>
        /// Stop timer attack
        /// </summary>
        public void StopTimerAttack()
        {
            isAttackStopped = true;
        }

        /// <summary>
        /// Update state of object, called every frame
        /// </summary>
        public override void OnUpdate()
        {
            timeout += Time.deltaTime;

            if (damageTimeout > 0 && !isAttackStopped)
            {
                if (timeout > damageTimeout)
                {
                    // Subtracting keeps the remainder so the period stays even. With an interval
                    // of 2 and a timeout of 2.1, the next cycle starts at 0.1.
                    timeout -= damageTimeout;
                    SimpleAttack();
                }
            }

            base.OnUpdate();
        }

        /// <summary>
        /// Start timer attack
        /// </summary>
        public void StartTimerAttack()
        {
            // Attacks once straight away and leaves isAttackStopped unchanged.
            SimpleAttack();
        }

        /// <summary>
        /// Simple attack all attackable objects around 
        /// </summary>
        public void SimpleAttack()
        {
            // Returns quietly when there is no damage processor or no current weapon.
            var damageProcessor = GetComponent<DamageProcessor>();
            if (damageProcessor == null)
                return;
            var weaponManager = GetComponent<WeaponManager>();
            if (weaponManager == null || weaponManager.GetCurrent() == null)
                return;

            //Gets element for attack
            var weapon = weaponManager.GetCurrent();
            // The weapon's attack distance is used as the search radius.
            var attackable = RaycastHelper.GetEntitiesInRadius(transform.position, weapon.GetAttackDistance());
            foreach (var attackableElement in attackable)
            {
                // Skips itself, any object with the same name, and targets that are not
                // attackable.
                if (attackableElement == this)
                    continue;
                if (attackableElement.name == this.name)
                    continue;
                if (!InteractionHelper.IsAttackable(attackableElement))
                    continue;

                var damageBlock =
                    GetComponent<WeaponManager>().GetCurrent().GetDamageBlock();
                // The epicenter is this object's position, sent as a string option on the first
                // damage entry.
                damageBlock.GetDamage(0).AddOption(
                        "epicenter", transform.position.GetString());

                damageProcessor.SendDamage(attackableElement,
                    damageBlock);
            }
        }
    }
}
