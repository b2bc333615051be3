/*
 * Runs a block stance in which the character keeps walking at half speed, and ends once the
 * special-attack input is released. OnStartRunning applies the effects, plays the start animation
 * on layer 2 and halves the mover's speed. Update feeds camera-relative movement to the mover each
 * frame and decides which release animation to play. An animation event named "punch" sends weapon
 * damage. OnStopRunning restores speed and leaves the mover running if input was present on the
 * last Update, so walking carries on after the block.
 */
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Libs.Input;
using SydaVio.Main.Helpers;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.SpellActions
{
	public class BlockSpecial : SpellAction
	{
		private string animation = "default";

		private readonly string beginAnimationName;

		private readonly string endAnimationName;

		private bool sendDamage;

		/// <summary>
		/// Reloaded from config "blockTimer" on each start and counted down by Update. Releasing
		/// before it reaches zero plays only the layer-2 return, not endAnimationName.
		/// </summary>
		private float blockTimer;

		private bool isStopWhileMoving = false;

		private Vector3 currentInput;

		public BlockSpecial(string name, string path, CharacterEntity characterEntity)
			: base(name, path, characterEntity)
		{
			beginAnimationName = config.GetString("beginAnimationName", "");
			endAnimationName = config.GetString("endAnimationName", "");
			weapon = characterEntity.gameObject.LoadWeaponByName(config.GetString("weapon", ""), config.GetString("weaponPath", ""));
		}

		public override void OnStartRunning()
		{
			blockTimer = config.GetFloat("blockTimer", 0f);
			sendDamage = false;
			AddDuringEffect();
			AddSelfEffect();
			if (!string.IsNullOrEmpty(beginAnimationName))
			{
				animator.CrossFadeIfExist(beginAnimationName, 0f, 2);
				animator.CrossFadeIfExist("Idle", 0f, 0);
			}
			base.OnStartRunning();
			// Halves whatever speed is current after the base start, e.g. 6 becomes 3; ResetSpeed
			// in OnStopRunning undoes it.
			mover.SetSpeed(mover.GetSpeed() / 2f);
		}

		public override void OnStopRunning()
		{
			mover.ResetSpeed();
			RemoveDuringEffect();
			if (!isStopWhileMoving)
			{
				mover.Stop();
			}
			animator.CrossFadeInFixedTime("default", 0f, 2);
			base.OnStopRunning();
		}

		public void Punch()
		{
			DamageSenderHelper.SendDamageWeapon(characterEntity, 0, weapon, null, null, false, false);
		}

		public override void OnEvent(object data)
		{
			string eventName = (string)data;
			if (eventName == "punch")
			{
				Punch();
			}
		}

		public override bool Update()
		{
			blockTimer -= Time.deltaTime;
			if (InputService.adaptiveControll.IsMove())
			{
				currentInput = InputService.adaptiveControll.Move();
				currentInput = currentInput.RotateAroundY(CameraEntity.current.angle);
				// Input of magnitude 0.2 or less counts as no movement, which acts as a dead zone.
				if (currentInput.magnitude > 0.2f)
				{
					mover.SetInput(currentInput, true);
				}
				else
				{
					mover.SetInput(Vector3.zero, true);
				}
			}
			else
			{
				mover.SetInput(Vector3.zero, true);
			}
			// sendDamage acts as a one-shot latch here: once a release is handled, neither branch
			// runs again.
			if (!InputService.adaptiveControll.IsSpecialAttack() && !sendDamage && blockTimer <= 0f)
			{
				if (!string.IsNullOrEmpty(endAnimationName))
				{
					animator.CrossFadeIfExist(animation, 0f, 2);
					animator.CrossFadeIfExist(endAnimationName, 0f, 0);
				}
				sendDamage = true;
			}
			else if (!InputService.adaptiveControll.IsSpecialAttack() && !sendDamage)
			{
				animator.CrossFadeIfExist(animation, 0f, 2);
				sendDamage = true;
			}
			isStopWhileMoving = mover.GetInput().magnitude > 0f;
			// Finishes only after the release is handled, layer 2 has returned to "default" and
			// layer 0 is no longer in a state tagged "block_attack".
			return animator.GetCurrentAnimatorStateInfo(2).IsName(animation) && sendDamage && !animator.GetCurrentAnimatorStateInfo(0).IsTag("block_attack");
		}
	}
}
