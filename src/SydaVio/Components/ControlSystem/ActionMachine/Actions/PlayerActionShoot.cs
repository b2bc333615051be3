/*
 * Each action is one shot: starting it stops the mover, turns toward the target, triggers weapon
 * slot 0 and posts the attack sound. The projectile only leaves on the animator's "punch" event,
 * and the action ends once the "punch"-tagged animation has played out.
 */
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Interfaces;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    // A mech fires its shooting weapon once, at the mouse point (ahead of it with a gamepad); the shot leaves on
    // the animation's "punch" event.
    public class PlayerActionShoot : BaseAction
    {
        private readonly GameEntity entity;
        private readonly IMover mover;
        private readonly Animator animator;
        private readonly Weapon weapon;
        private Vector3 target;
        private bool isAnimationStarted;

        public PlayerActionShoot(GameEntity gameEntity) : base(2, false, "shoot")
        {
            entity = gameEntity;
            mover = entity.GetComponent<IMover>();
            animator = entity.GetComponent<Animator>();
            // The weapon is whichever was current when the action was built.
            weapon = entity.GetComponent<ShootWeaponManager>().GetCurrent();
        }

        public override void OnStartRunning()
        {
            base.OnStartRunning();
            mover.Stop();
            // With a gamepad the target lies straight ahead at the weapon's attack distance;
            // otherwise it is the terrain point under the mouse.
            target = GameController.instance.inputService.IsGamepad()
                ? entity.cachedTransform.position + entity.cachedTransform.forward * weapon.GetAttackDistance(0)
                : RaycastHelper.RaycastTerrain(Input.mousePosition);
            mover.SetRotateTarget(target, 1);
            isAnimationStarted = false;
            weapon.Attack(0);
            entity.cachedTransform.AudioPostEvent("Play_" + entity.GetSoundKey() + "_" + weapon.GetSoundKey() + "_Attack");
        }

        public override void OnStopRunning()
        {
            base.OnStopRunning();
            if (IsStarted())
            {
                mover.Stop();
                weapon.ResetTriger();
            }
        }

        public override bool Update()
        {
            bool inShot = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
            isAnimationStarted |= inShot;
            // Ends only after a "punch"-tagged state has been entered, then left, with no
            // transition running. Before that state is reached, isAnimationStarted is false and
            // keeps the action from ending.
            return isAnimationStarted && !inShot && !animator.IsInTransition(0);
        }

        public override void OnEvent(object data)
        {
            if ((data as string) == "punch")
            {
                weapon.OnAnimationAttack(0, target, null, false, false);
            }
        }
    }
}
