/*
 * Performs a jump attack along a direction fixed at start. That direction is the camera-relative
 * move input, or the character's forward when there is none. The character moves to
 * "IgnoreEnemyLayer", and a pooled SpellCollider 1.8 units ahead reports contacts to Collision.
 * Each Update drives the mover along that direction at "jumpSpeed", scaled by the animator's
 * "speed_curve" when it exists. Weaker attackable targets take weapon damage, while one of equal
 * or higher damageClass halts the jump. OnStopRunning restores the "Player" layer and the speed,
 * then releases the collider.
 */
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Libs.Input;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.SpellActions
{
	public class JumpSpecial : SpellAction
	{
		private SpellCollider spellCollider;

		/// <summary>
		/// Travel direction chosen at start. It is not normalized, so it keeps the raw stick
		/// magnitude.
		/// </summary>
		private Vector3 dv;

		/// <summary>
		/// Latch set once layer 0 enters a "jump"-tagged state, so Update cannot end before the
		/// animation has begun.
		/// </summary>
		private bool isAnimationStarted;

		private bool stop;

		public JumpSpecial(string name, string path, CharacterEntity characterEntity)
			: base(name, path, characterEntity)
		{
			weapon = characterEntity.gameObject.LoadWeaponByName(config.GetString("weapon", ""), config.GetString("weaponPath", ""));
		}

		public override void OnStartRunning()
		{
			spellCollider = GameController.instance.pooler.Fetch("SpellCollider", true).GetComponent<SpellCollider>();
			spellCollider.transform.parent = characterEntity.cachedTransform;
			spellCollider.gameObject.transform.localPosition = new Vector3(0f, 0f, 1.8f);
			spellCollider.gameObject.transform.localRotation = Quaternion.identity;
			// OnStopRunning clears this callback before the collider goes back to the pool.
			spellCollider.collision = Collision;
			characterEntity.gameObject.layer = LayerMask.NameToLayer("IgnoreEnemyLayer");
			AddDuringEffect();
			AddSelfEffect();
			mover.Stop();
			mover.MoveToUpdate = true;
			animator.CrossFadeIfExist(config.GetString("jumpAnimationName", ""), 0f, 0);
			dv = characterEntity.transform.forward;
			Vector3 moveInput = InputService.adaptiveControll.Move();
			if (moveInput != Vector3.zero)
			{
				moveInput = moveInput.RotateAroundY(CameraEntity.current.angle);
				dv = moveInput;
			}
			Quaternion rotation = Quaternion.LookRotation(dv);
			characterEntity.cachedTransform.rotation = rotation;
			isAnimationStarted = false;
			stop = false;
			base.OnStartRunning();
		}

		private void Collision(GameObject gameObject)
		{
			GameEntity gameEntity = gameObject.GetGameEntity();
			// Ignores the caster itself and objects that have no GameEntity.
			if (gameEntity == characterEntity || gameEntity == null)
			{
			}
			else
			{
				// Objects on the "Small" layer get OnFragile whether or not they are attackable.
				if (gameEntity.gameObject.layer == LayerMask.NameToLayer("Small"))
				{
					gameEntity.SendMessage("OnFragile", null, SendMessageOptions.DontRequireReceiver);
				}
				if (InteractionHelper.IsAttackable(gameEntity, null))
				{
					// E.g. a target of damageClass 2 against a caster of 1 stops the jump, while a
					// target of 0 takes damage. A missing key counts as 0, so two entities without
					// it also stop.
					if (gameEntity.config.GetInt("damageClass", 0) >= characterEntity.config.GetInt("damageClass", 0))
					{
						stop = true;
						mover.Stop();
					}
					else
					{
						damageProcessor.SendDamage(gameEntity, weapon.GetDamageBlock(0, false), null);
					}
				}
			}
		}

		public override void OnStopRunning()
		{
			mover.Stop();
			stop = false;
			mover.ResetSpeed();
			mover.MoveToUpdate = false;
			characterEntity.gameObject.layer = LayerMask.NameToLayer("Player");
			if (spellCollider != null && spellCollider.gameObject != null)
			{
				spellCollider.collision = null;
				GameController.instance.pooler.Release(spellCollider.gameObject);
				spellCollider = null;
			}
			RemoveDuringEffect();
			base.OnStopRunning();
		}

		public override bool Update()
		{
			mover.SetSpeed(config.GetFloat("jumpSpeed", 0f));
			float speedFactor = 1f;
			// Without a "speed_curve" parameter the factor stays 1 and the jump runs at plain
			// jumpSpeed.
			if (characterEntity.IsAnimatorParameterExists("speed_curve"))
			{
				speedFactor = animator.GetFloat("speed_curve");
			}
			mover.SetInput(dv * speedFactor, true);
			if (dv.sqrMagnitude > 0f)
			{
				Quaternion rotation = Quaternion.LookRotation(dv);
				characterEntity.cachedTransform.rotation = rotation;
			}
			if (!isAnimationStarted)
			{
				isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("jump");
			}
			// Ends when the jump animation has started and then left the "jump" tag, or at once
			// after a stopping collision.
			return (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("jump")) || stop;
		}
	}
}
