/*
 * Plays a mob's hit reaction. On start it clears trails, halts the mover and cuts straight into
 * the "Hit" animator state. Update ends the action once layer 0 has entered that state and then
 * left it.
 */
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
	public class MobActionHit : BaseAction
	{
		private Animator animator;

		private GameEntity entity;

		private bool isAnimationStarted;

		public MobActionHit(GameObject obj) : base(5, false, "hit")
		{
			animator = obj.GetComponent<Animator>();
			entity = obj.GetGameEntity();
		}

		public override void OnStartRunning()
		{
			base.OnStartRunning();
			entity.gameObject.ClearTrails();
			entity.StopMover();
			isAnimationStarted = false;
			animator.CrossFadeIfExist("Hit", 0f);
		}

		public override void OnStopRunning()
		{
			base.OnStopRunning();
			entity.StopMover();
		}

		public override bool Update()
		{
			// The flag makes completion wait until "Hit" has actually been reached, because the
			// zero-length crossfade may not switch the state until the animator's next update.
			// Without it, the old state could end the action on its first Update.
			if (!isAnimationStarted && animator.GetCurrentAnimatorStateInfo(0).IsName("Hit"))
			{
				isAnimationStarted = true;
			}
			return isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsName("Hit");
		}
	}
}
