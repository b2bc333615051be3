/*
 * Stuns a mob for a fixed number of seconds. Start stops the mover, plays "Stun", adds a stun
 * marker to the entity's health card and posts a sound. Stop crossfades back to "Move" and removes
 * the marker. Update only counts the timeout down.
 */
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;
using SydaVio.UI.InGame;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
	public class MobActionStun : BaseAction
	{
		private Animator animator;

		private float timeout;

		private GameEntity entity;

		private IMover mover;

		public MobActionStun(GameObject obj, float timeout) : base(4, true, "stun")
		{
			animator = obj.GetComponent<Animator>();
			entity = obj.GetComponent<GameEntity>();
			mover = obj.GetComponent<IMover>();
			this.timeout = timeout;
			instant = false;
		}

		public override void OnStartRunning()
		{
			base.OnStartRunning();
			entity.gameObject.ClearTrails();
			mover.Stop();
			animator.CrossFadeIfExist("Stun", 0f);
			GameController.Service<UIHealthCardManager>().AddEffect("stun", entity);
			entity.cachedTransform.AudioPostEvent("Play_" + entity.GetSoundKey() + "_GetStun");
		}

		public override void OnStopRunning()
		{
			base.OnStopRunning();
			mover.Stop();
			animator.CrossFadeIfExist("Move", 0f);
			GameController.Service<UIHealthCardManager>().RemoveEffect("stun", entity);
		}

		public override bool Update()
		{
			// Ends once the timeout goes strictly below zero. At 60 frames per second, a 2-second
			// stun lasts about 120 frames.
			timeout -= Time.deltaTime;
			return timeout < 0f;
		}
	}
}
