/*
 * Plays one weapon throw toward a fixed world point. OnPushed raises the priority from 2 to 3.
 * Starting the action stops movement, speeds up the animator with the weapon's "animatorSpeed"
 * (default 2) and triggers the attack. Each Update turns the character toward the target. The
 * "punch" animation event applies the weapon's hit at the target, and the action ends once an
 * animator state tagged "punch" has been entered and left with no transition in progress. Stopping
 * resets the animator speed to 1 and deactivates the weapon.
 */
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Components.Weapons;
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem.ActionMachine;

namespace SydaVio.Main.Components.ControlSystem.ActionMachine.Actions
{
	public class PlayerActionThrow : BaseAction
	{
		private GameEntity entity;
		private readonly Vector3 target;
		private readonly Mover mover;
		private readonly Animator animator;
		private readonly Weapon weapon;
		private readonly Weapon oldWeapon;

		private float defaultAnimatorSpeed = 2f;
		private bool isAnimationStarted = false;

		public PlayerActionThrow(GameEntity gameEntity, Vector3 target, Weapon weapon) : base(2, false, "attack")
		{
			this.weapon = weapon;
			entity = gameEntity;
			mover = entity.GetComponent<Mover>();
			animator = entity.GetComponent<Animator>();
			defaultAnimatorSpeed = weapon.config.GetFloat("animatorSpeed", defaultAnimatorSpeed);
			this.target = target;
		}

		public override void OnPushed()
		{
			priority = 3;
		}

		public override void OnStartRunning()
		{
			mover.Stop();
			animator.speed = defaultAnimatorSpeed;

			weapon.Attack(0);
			entity.cachedTransform.AudioPostEvent("Play_" + entity.name + "_" + weapon.Name + "_Attack");
		}

		public override void OnStopRunning()
		{
			base.OnStopRunning();
			mover.Stop();
			weapon.ResetTriger();
			animator.speed = 1f;
			weapon.OnDeactivate(entity);
		}

		public override bool Update()
		{
			// Latches when the punch state first appears, so the completion check below cannot
			// pass before the animation has begun.
			if (!isAnimationStarted && animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
			{
				isAnimationStarted = true;
			}

			mover.SetRotateTarget(target, 1);

			bool isAnimationComplete = isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch") && !animator.IsInTransition(0);
			return isAnimationComplete;
		}

		public override void OnEvent(object evdata)
		{
			string eventname = (string)evdata;

			if (eventname == "punch")
			{
				ApplyDamage(0);
			}
		}

		public void ApplyDamage(int punchIndex)
		{
			// The punchIndex argument is not used here: index 0 is always passed to the weapon.
			weapon.OnAnimationAttack(0, target, null, false, false);
		}

		public override bool IsContinuous()
		{
			return false;
		}
	}
}
