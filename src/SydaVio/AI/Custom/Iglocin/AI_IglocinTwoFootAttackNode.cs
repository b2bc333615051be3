/*
 * Makes the entity turn in place toward its target and then perform one punch with the current
 * weapon. Visit checks the target from the parent's storage on every tick and fails if it is gone
 * or not attackable. It then steps through two phases. The turn phase feeds a smoothed "turn"
 * animator value and also rotates the transform until the facing error is under "angleOffset",
 * then starts the weapon attack. The attack phase succeeds once an animator state tagged "punch"
 * has started and then ended. A "punch" animation event deals the damage, plays the effects and
 * posts the sound.
 */
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Enemies.Giant;
using SydaVio.Helpers;
using SydaVio.Extensions;
using SydaVio.Main.Helpers;
using SydaVio.Main.Services;
using System;
using UnityEngine;

namespace SydaVio.AI.Custom.Iglocin
{
	public class AI_IglocinTwoFootAttackNode : BTNode
	{
		/// <summary>
		/// These are the phases that run while the node is in the running status. Turn is always
		/// entered first.
		/// </summary>
		private enum Action
		{
			Turn,
			Attack
		}

		private Animator animator;
        /// <summary>
        /// This is set once the base layer enters a "punch"-tagged state, so the node can tell that
        /// the punch has finished and has not merely failed to start yet.
        /// </summary>
        private bool isAnimationStarted;
		private Action action;
		private WeaponManager weaponManager;
		/// <summary>
		/// This is the smoothed turn value in [-1, 1], with negative values meaning the target is
		/// to the right. It is kept across ticks and is not reset when the node restarts.
		/// </summary>
		private float turnAmount;

		public AI_IglocinTwoFootAttackNode(GameEntity entity) : base(entity, null)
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

            if (!InteractionHelper.IsAttackable(target, null))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                // The first tick only resets state and switches to running. Turning begins on the
                // next tick.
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
                            // Eases the turn parameter back to 0 during the punch so the blend
                            // stops turning.
                            animator.SetFloat("turn", Mathf.Lerp(animator.GetFloat("turn"), 0f, Time.deltaTime * 10f));
                            if (!isAnimationStarted)
                            {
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
			// The direction is flattened to the horizontal plane, so height differences do not
			// affect the angle.
			Vector3 targetPos = target.cachedTransform.position - entity.cachedTransform.position;
			targetPos.y = 0;
			targetPos.Normalize();

			// Vector3.Angle is unsigned (0 to 180), so the sign comes from the cross product's y.
			// With forward (0,0,1) and the target at (1,0,0), cross.y = 1, which gives angle -90.
			// A target to the right therefore gives a negative angle.
			float angle = Vector3.Angle(entity.cachedTransform.forward, targetPos) * -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, targetPos).y);
		    // The value is smoothed twice. At 60 fps with angle -90, the goal is -1, the factor is
		    // 0.25, turn = -0.25 and turnAmount becomes -0.0625 on the first tick.
		    float turn = Mathf.Lerp(turnAmount, Mathf.Clamp(angle / 90f, -1f, 1f), Time.deltaTime * 15f);
		    turnAmount = Mathf.Lerp(turnAmount, turn, Time.deltaTime * 15f);
			animator.SetFloat("turn", turnAmount);

            ApplyExtraTurnRotation();

            // Once facing is within the tolerance (25° by default), Attack is called once.
            // Switching to the Attack phase stops it from being called again.
            if (Mathf.Abs(angle) < GetConfigFloat("angleOffset", 25f))
			{
				weaponManager.GetCurrent().Attack();
				action = Action.Attack;
			}
		}

        private void ApplyExtraTurnRotation()
        {
            // Adds yaw on top of the animation. In the example above, -(-0.0625) * 180 / 60 gives
            // 0.1875° to the right this frame.
            entity.cachedTransform.Rotate(0, -turnAmount * GetConfigFloat("turnSpeed", 180f) * Time.deltaTime, 0);
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        public override void OnEvent(object evdata)
		{
			string key = (string)evdata;
			if (key == "punch")
			{
			    GameEntity[] targets = DamageSenderHelper.GetRangedEntities(entity, entity.cachedTransform.position, entity.cachedTransform.forward, weaponManager.GetCurrent().GetSector(0, 45), 1, weaponManager.GetCurrent().GetAttackRange(0));
                DamageProcessor damageProcessor = entity.GetComponent<DamageProcessor>();
                for (int i = 0; i < targets.Length; i++)
                {
                    // The attacker itself and GiantBossPart instances in the sector are skipped.
                    // Every other entity that is returned takes the weapon's first damage block.
                    if (targets[i].gameObject != entity.gameObject && !(targets[i] is GiantBossPart))
                    {
                        damageProcessor.SendDamage(targets[i], weaponManager.GetCurrent().GetDamageBlock(0));
                    }
                }

                // The same effect list is attached and then immediately detached.
                GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank"), weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
                GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank"), weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
				entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
			}

			base.OnEvent(evdata);
		}
	}
}
