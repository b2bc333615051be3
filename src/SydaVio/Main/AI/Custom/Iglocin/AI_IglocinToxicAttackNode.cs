/*
 * Runs a toxic attack. The entity turns in place toward the stored target until the target lies
 * within a narrow angle, fires its current weapon once, then waits for the animator's "punch"
 * tagged state to begin and end before succeeding. Turning drives the animator's "turn" parameter
 * and also rotates the transform directly. No damage is dealt in this node; whatever firing does
 * is left to the weapon's Attack call.
 */
using System;
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.AI;
using SydaVio.AI.Targeting;
using SydaVio.Core;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem;
using SydaVio.Entities;
using SydaVio.Helpers;
using SydaVio.Main.Components;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.DamageSystem.Components;

namespace SydaVio.Main.AI.Custom.Iglocin
{
	public class AI_IglocinToxicAttackNode : BTNode
	{
		private enum Action {
			Turn,
			Attack
		}

		private Animator animator;
		private Action action;
		private WeaponManager weaponManager;
		/// <summary>
		/// A smoothed turn signal within -1 to 1; starting a run does not reset it, so it carries
		/// over from the previous run.
		/// </summary>
		private float turnAmount;
		private bool isAnimationStarted;

		public AI_IglocinToxicAttackNode(GameEntity entity) : base(entity)
		{
			animator = entity.GetComponent<Animator>();
			weaponManager = entity.GetComponent<WeaponManager>();
			if (weaponManager == null)
			{
				throw new Exception("Weapon manager is null: " + entity.name);
			}
		}

		public override void Visit()
		{
			// These checks run every visit, so losing the target fails the node even while it is
			// turning or attacking.
			if (!entity.IsHaveTarget())
			{
				status = BTStatus.NODE_FAILURE;
				return;
			}

			GameEntity target = parent.storage["target"] as GameEntity;

			if (target == null)
			{
				status = BTStatus.NODE_FAILURE;
				return;
			}

			switch (status)
			{
				case BTStatus.NODE_READY:
					isAnimationStarted = false;
					status = BTStatus.NODE_RUNNING;
					action = Action.Turn;
					break;

				case BTStatus.NODE_RUNNING:
					switch (action)
					{
						case Action.Turn:
							TurnTo(target);
							break;

						case Action.Attack:
							// Eases "turn" back toward zero at ten times Time.deltaTime per frame
							// during the attack.
							animator.SetFloat("turn", Mathf.Lerp(animator.GetFloat("turn"), 0f, Time.deltaTime * 10f));
							// The latch waits for the punch state to begin, so success is reported
							// only once that state has been left.
							if (!isAnimationStarted) {
								isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
							}
							if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
							{
								status = BTStatus.NODE_SUCCESS;
							}
							break;
					}
					break;
			}
		}

		private void TurnTo(GameEntity target)
		{
			Vector3 direction = target.cachedTransform.position - entity.cachedTransform.position;
			direction.y = 0f;
			direction.Normalize();

			// The unsigned angle is signed by the negated cross product y. A target 30 degrees to
			// the left gives +30, and one to the right gives -30.
			float angle = Vector3.Angle(entity.cachedTransform.forward, direction) * -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, direction).y);
			// The target turn is the angle/90 clamped to ±1 and approached through two lerps. For
			// example, 30 degrees left gives 0.333; from 0 at a Time.deltaTime of 0.02, it reaches
			// 0.1 and then 0.03.
			float lastAmount = Mathf.Lerp(turnAmount, Mathf.Clamp(angle / 90f, -1f, 1f), Time.deltaTime * 15f);

			turnAmount = Mathf.Lerp(turnAmount, lastAmount, Time.deltaTime * 15f);

			animator.SetFloat("turn", turnAmount);

			ApplyExtraTurnRotation();

			// The tolerance defaults to 5 degrees, tighter than a punch. For example, a yaw of 4
			// fires, while 6 keeps the entity turning.
			if (Mathf.Abs(angle) < GetConfigFloat("angleOffset", 5f))
			{
				weaponManager.GetCurrent().Attack(-1);
				action = Action.Attack;
			}
		}

		private void ApplyExtraTurnRotation()
		{
			// Rotates opposite to turnAmount's sign at "turnSpeed" (default 180) degrees per
			// second scaled by turnAmount, which turns the entity toward the target.
			entity.cachedTransform.Rotate(0f, -turnAmount * GetConfigFloat("turnSpeed", 180f) * Time.deltaTime, 0f);
		}

		public override bool CanInterrupt()
		{
			return false;
		}
	}
}
