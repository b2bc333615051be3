/*
 * Runs a melee punch in two stages. First the entity turns in place toward the stored target until
 * the target lies within an angle tolerance. Then it fires the current weapon and waits for the
 * animator's "punch" tagged state to begin and end before succeeding. Turning drives both the
 * animator's "turn" parameter and an extra transform rotation. Damage is not dealt in Visit; it is
 * dealt when a "punch" event reaches OnEvent, which hits entities in front of the point fixed when
 * the attack fired.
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
using SydaVio.Entities.Camera;
using SydaVio.Main.Helpers;

namespace SydaVio.Main.AI.Custom.Iglocin
{
	public class AI_ExcavatorSimpleAttackNode : BTNode
	{
		/// <summary>
		/// The stages of one run: Turn until aligned, then Attack until the punch animation
		/// finishes.
		/// </summary>
		private enum Action {
			Turn,
			Attack
		}

		private Animator animator;
		private Action action;
		private WeaponManager weaponManager;
		/// <summary>
		/// The point 5 units ahead of the entity, captured when the attack fires, used as the
		/// center of the damage query.
		/// </summary>
		private Vector3 attackCenterPosition;
		/// <summary>
		/// A smoothed turn signal that stays within -1 to 1; it carries over between runs because
		/// starting a run does not reset it.
		/// </summary>
		private float turnAmount;
		/// <summary>
		/// Set once the animator enters the "punch" tagged state, so that leaving that state marks
		/// the end of the attack.
		/// </summary>
		private bool isAnimationStarted;

		public AI_ExcavatorSimpleAttackNode(GameEntity entity) : base(entity)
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
			// The target checks run on every visit, so losing the target or making it unattackable
			// fails the node even in the middle of an attack.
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
            else if (!InteractionHelper.IsAttackable(target, null))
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
							// Eases "turn" back toward zero by a Time.deltaTime fraction each
							// frame while the punch plays.
							animator.SetFloat("turn", Mathf.Lerp(animator.GetFloat("turn"), 0f, Time.deltaTime));
							// Without this latch the node would succeed on the frames before the
							// animator moves into the punch state.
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

        public override void Stop()
        {
            
        }

        private void TurnTo(GameEntity target)
		{
			Vector3 direction = target.cachedTransform.position - entity.cachedTransform.position;
			direction.y = 0f;
			direction.Normalize();

			// This is the signed yaw to the target: the unsigned angle negated by the sign of the
			// cross product's y. A target 60 degrees to the right gives -60, and one to the left
			// gives +60.
			float angle = Vector3.Angle(entity.cachedTransform.forward, direction) * -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, direction).y);
			// Smooths twice toward angle/90 clamped to ±1. For example, from 0 toward -0.667 with
			// a Time.deltaTime of 0.02, the first step gives -0.2 and the second gives -0.06.
			float lastAmount = Mathf.Lerp(turnAmount, Mathf.Clamp(angle / 90f, -1f, 1f), Time.deltaTime * 15f);

			turnAmount = Mathf.Lerp(turnAmount, lastAmount, Time.deltaTime * 15f);

			animator.SetFloat("turn", turnAmount);

			ApplyExtraTurnRotation();

			// The attack fires once the yaw is within "angleOffset" degrees (default 25); this
			// frame's rotation has already been applied.
			if (Mathf.Abs(angle) < GetConfigFloat("angleOffset", 25f))
			{
				// The point is fixed here so the later punch event strikes where the entity faced
				// at launch.
				attackCenterPosition = entity.cachedTransform.position + entity.cachedTransform.forward * 5f;
				weaponManager.GetCurrent().Attack(-1);
				action = Action.Attack;
			}
		}

		private void ApplyExtraTurnRotation()
		{
			// Rotates by -turnAmount times "turnSpeed" (default 180) degrees per second. For
			// example, a turnAmount of -0.06 turns about 0.2 degrees right in a 0.02 second frame.
			entity.cachedTransform.Rotate(0f, -turnAmount * GetConfigFloat("turnSpeed", 180f) * Time.deltaTime, 0f);
		}

        public override void OnEvent(object evdata)
        {
            // Event data must be a string for this cast.
            string type = (string)evdata;
            if (type == "punch")
            {
                // Gathers entities within the current weapon's sector and attack range (index 0)
                // around the stored center, using the entity's current forward.
                GameEntity[] targets = DamageSenderHelper.GetRangedEntities(entity, attackCenterPosition, entity.cachedTransform.forward, weaponManager.GetCurrent().GetSector(0, 45f), 1f, weaponManager.GetCurrent().GetAttackRange(0));
                DamageProcessor damageProcessor = entity.GetComponent<DamageProcessor>();
                for (int i = 0; i < targets.Length; i++)
                {
                    // The attacker itself and GiantBossPart entities never take this damage.
                    if (targets[i].gameObject != entity.gameObject && !(targets[i] is SydaVio.Entities.Enemies.Giant.GiantBossPart))
                    {
                        damageProcessor.SendDamage(targets[i], weaponManager.GetCurrent().GetDamageBlock(0, false), null);
                    }
                }

                // Attaches and then detaches the weapon's "on_punch_weapon_fx_effect" list from
                // the entity's configured "fxBank".
                GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
                GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
                entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
            }
            // Base handling runs for every event, whether or not it is a punch.
            base.OnEvent(evdata);
        }

		public override bool CanInterrupt()
		{
			return false;
		}
	}
}
