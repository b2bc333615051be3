/*
 * Shows the aiming aids of a grenade throw: a ring around the player sized to the weapon's attack
 * distance, a damage-radius marker that follows the spell cursor, and optional slow motion.
 * PrepareStart sets them up and PrepareStop removes them. While isStart is set, OnUpdate throws
 * when the attack input arrives, or when a gamepad player releases spell selection. An exit or
 * special attack cancels through the weapon's OnDeactivate, and every exit ends in
 * StopGrenadeVisualizer.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Components.Weapons;
using SydaVio.Libs.Input;

namespace SydaVio.Components.Character
{
    public partial class GrenadeModeVisualizer : BaseComponent
    {
        /// <summary>
        /// Name of the input layer that the adaptive control checks for presses and that
        /// PrepareStop removes.
        /// </summary>
        const string layer = "layer-grenade-visualizer";

        float radius_damage;

        private GameObject jumpRadius ;
        private GameObject targetRadius;

        private ShootWeaponManager shootWeaponManager;

        public bool isStart;

        private Weapon weapon;

        private int index;

        public override void Awake ()
        {
            base.Awake ();

            shootWeaponManager = GetComponent<ShootWeaponManager>();
        }

        /// <summary>
        /// OnUpdate calls this right after a throw or cancel; clearing isStart keeps the throw
        /// branches from firing again next frame.
        /// </summary>
        public void StopGrenadeVisualizer()
        {
            PrepareStop();
            isStart = false;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // On a gamepad, letting go of spell selection while this layer is active counts as the
            // throw.
            if (isStart
                && !InputService.adaptiveControll.IsSelectSpell()
                && InputService.adaptiveControll.CheckLayer (layer)
                && GameController.instance.inputService.IsGamepad())
            {
                Throw ();
                StopGrenadeVisualizer ();
            }

            if (isStart && InputService.adaptiveControll.WasAttack (layer))
            {
                Throw ();
                StopGrenadeVisualizer ();
            }
            // Cancels without throwing. Unlike the two branches above, this one does not check
            // isStart.
            if ((InputService.adaptiveControll.ExitPressed () && InputService.adaptiveControll.CheckLayer (layer)) ||
                InputService.adaptiveControll.WasSpecialAttack (layer))
            {
                weapon.OnDeactivate (Entity);

                StopGrenadeVisualizer ();
            }
        }

        public void PrepareStart()
        {
            // Both branches place the ring the same way: x and z scale equal the attack distance,
            // it is parented to the player, and it is raised 0.21 above the player's origin.
            if (jumpRadius == null)
            {
                jumpRadius = GameController.instance.pooler.Fetch("distance", true);
                jumpRadius.transform.localScale = new Vector3(
                    weapon.GetAttackDistance(0),
                    0.1f,
                    weapon.GetAttackDistance(0));

                jumpRadius.transform.parent = GameController.instance.playerEntity.transform;
                jumpRadius.transform.localPosition =  new Vector3(0f, 0.21f, 0f);
                jumpRadius.SetActive(true);
            }
            else
            {
                jumpRadius.transform.localScale = new Vector3(
                    weapon.GetAttackDistance(0),0.1f,
                    weapon.GetAttackDistance(0));
                jumpRadius.transform.parent = GameController.instance.playerEntity.transform;
                jumpRadius.transform.localPosition = new Vector3(0f, 0.21f, 0f);
                jumpRadius.SetActive(true);
            }

            if (targetRadius == null)
            {
                targetRadius = GameController.instance.pooler.Fetch("distanceTarget", true);
                // Scaled by twice radius_damage, a diameter. This size is only set when the marker
                // is first fetched.
                targetRadius.transform.localScale = new Vector3(radius_damage * 2,0.1f,radius_damage * 2);
                targetRadius.transform.parent = GameController.instance.playerEntity.transform;
                targetRadius.transform.localPosition = Vector3.zero;
                SydaVio.Main.Helpers.FollowToSpellCursor followToSpellCursor = targetRadius.AddComponent<SydaVio.Main.Helpers.FollowToSpellCursor>();
                // The follower gets the same radius as the ring.
                followToSpellCursor.Radius = weapon.GetAttackDistance(0);
                targetRadius.SetActive(true);
            }
            else
            {
                SydaVio.Main.Helpers.FollowToSpellCursor followToSpellCursor = targetRadius.GetComponent<SydaVio.Main.Helpers.FollowToSpellCursor>();
                targetRadius.transform.localPosition = Vector3.zero;
                // A reused marker may lack the follower, so it is added when missing.
                if (followToSpellCursor == null)
                    followToSpellCursor = targetRadius.AddComponent<SydaVio.Main.Helpers.FollowToSpellCursor>();
                followToSpellCursor.Radius = weapon.GetAttackDistance(0);
                targetRadius.SetActive(true);
            }

            // With useSlowMotion set in the entity config, game time runs at a fifth of normal
            // speed until PrepareStop restores it.
            if(Entity.config.GetBool("useSlowMotion",false))
            {
                Time.timeScale = 0.2f;
            }
        }

        public void PrepareStop()
        {
            // Time scale goes back to 1 even if slow motion was never started.
            Time.timeScale = 1f;

            if(jumpRadius != null)
            {
                // The markers are destroyed rather than returned to the pooler, and the nulled
                // fields make the next PrepareStart fetch fresh ones.
                DestroyImmediate(jumpRadius);
                jumpRadius = null;
            }
            if(targetRadius != null)
            {
                DestroyImmediate(targetRadius);
                targetRadius = null;
            }

            InputService.adaptiveControll.RemoveFrame(layer);
        }
    }
}
