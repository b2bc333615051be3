/*
 * Plays a quick stop on a mob. Starting the action halts its movement and switches the animator
 * straight to "RunStopFast" on layer 0. Update reports completion only after that state has been
 * entered and then left again, and stopping the action halts the mover once more.
 */
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;
using SydaVio.Components.ControlSystem.ActionMachine;

namespace SydaVio.Main.Components.ControlSystem.ActionMachine.Actions
{
	public class MobActionFastStop : BaseAction
	{
		private readonly IMover _mover;
		private readonly Animator _animator;

		/// <summary>
		/// Set once the animator is actually in "RunStopFast". Without this flag, Update would
		/// report completion on the very first frame, before the cross-fade has taken effect.
		/// </summary>
		private bool _isAnimationStarted;

		public MobActionFastStop(GameObject obj) : base(1, false, "fastStop")
		{
			_animator = obj.GetComponent<Animator>();
			_mover = obj.GetComponent<IMover>();
		}

		public override void OnStartRunning()
		{
			base.OnStartRunning();
			_mover.Stop();

			_isAnimationStarted = false;
			// A zero-length cross-fade on layer 0. The state change may only show up in a later
			// Update, which is why the flag is reset just before this call.
			_animator.CrossFadeIfExist("RunStopFast", 0f, 0);
		}

		public override void OnStopRunning()
		{
			base.OnStopRunning();
			_mover.Stop();
		}

		public override bool Update()
		{
			if (!_isAnimationStarted && _animator.GetCurrentAnimatorStateInfo(0).IsName("RunStopFast"))
			{
				_isAnimationStarted = true;
			}

			// True once the stop state has been seen and the animator has moved on to any other
			// state.
			return _isAnimationStarted && !_animator.GetCurrentAnimatorStateInfo(0).IsName("RunStopFast");
		}
	}
}
