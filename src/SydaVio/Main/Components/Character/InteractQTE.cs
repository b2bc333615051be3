/*
 * Drives a timed interact prompt. OnStartInteractQte arms it from the current weapon's config.
 * OnUpdate then waits for animator layer 0 to leave its transition, waits the start offset, and
 * shows an image that shrinks over the window length before hiding it. Both durations are divided
 * by the animation speed modifier, and every late update keeps the image above the entity's head.
 */
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Components.Weapons;
using SydaVio.Components.ControlSystem;
using SydaVio.Core;
using SydaVio.Components;

namespace SydaVio.Main.Components.Character
{
	public class InteractQTEController : BaseComponent
	{

		public enum eState
		{
			WAIT_FOR_ANIMATION,
			WAIT_FOR_QTE,
			WAIT_FOR_QTE_FINISH,
			NONE
		}

		public float timeMarkStart;
		public float startOffset = 0.3f;
		public float windowLength = 0.3f;

		public eState state = eState.NONE;

		public Animator animator;

		Image qteImage;

		public override void Awake()
		{
			base.Awake();

			this.animator = GetComponent<Animator>();
			// Needs a scene object named interactQTE with an Image on it; the prompt starts
			// hidden.
			this.qteImage = GameObject.Find("interactQTE").GetComponent<Image>();
			qteImage.enabled = false;
		}

		public void OnStartInteractQte()
		{
			WeaponManager wm = GetComponent<WeaponManager>();

			// When the weapon turns the prompt off, the state and timings are left as they were.
			if (wm.GetCurrent().config.GetBool("qteEnabled", true))
			{
				state = eState.WAIT_FOR_ANIMATION;
				startOffset = wm.GetCurrent().config.GetFloat("qteOffset", 0.0f);
				windowLength = wm.GetCurrent().config.GetFloat("qteLength", 0.7f);
			}
		}

		public bool IsInteractQueued()
		{
			return this.Entity.GetComponent<PlayerController>().actionMachine.GetActionCount("interact") > 0;
		}

		public override void OnLateUpdate()
		{
			base.OnLateUpdate();

			qteImage.rectTransform.position = Camera.main.WorldToScreenPoint(Entity.cachedTransform.position + Vector3.up * Entity.height);
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			switch (state)
			{
				case eState.WAIT_FOR_ANIMATION:
					{
						if (!animator.IsInTransition(0))
						{
							timeMarkStart = GameController.instance.gameTime;
							state = eState.WAIT_FOR_QTE;

							// Faster animation shortens both timings: an offset of 0.2 and a
							// length of 0.6 at speed 2 become 0.1 and 0.3.
							startOffset *= 1.0f / Entity.GetComponent<AnimationSpeedModifierComponent>().GetModifiedSpeed();
							windowLength *= 1.0f / Entity.GetComponent<AnimationSpeedModifierComponent>().GetModifiedSpeed();
							qteImage.enabled = false;
						}
					}
					break;

				case eState.WAIT_FOR_QTE:
					{
						if (GameController.instance.gameTime - timeMarkStart >= startOffset)
						{
							timeMarkStart = GameController.instance.gameTime;
							state = eState.WAIT_FOR_QTE_FINISH;
							qteImage.rectTransform.localScale = Vector3.one;
							qteImage.enabled = true;
						}
					}
					break;

				case eState.WAIT_FOR_QTE_FINISH:
					{
						// Scale goes linearly from 1 to 0.3 over the window. With a 0.3 s window,
						// 0.15 s in gives a scale of 0.65.
						qteImage.rectTransform.localScale = Vector3.Lerp(Vector3.one, new Vector3(0.3f, 0.3f, 0.3f), Mathf.Clamp01((GameController.instance.gameTime - timeMarkStart) / windowLength));

						if (GameController.instance.gameTime - timeMarkStart >= windowLength)
						{
							qteImage.enabled = false;
							state = eState.NONE;
						}
					}
					break;
			}
		}

		public void ResetQTE()
		{
			qteImage.enabled = false;
			state = eState.NONE;
		}

		public bool IsQTEActive()
		{
			// True only while the shrinking prompt is on screen, not while waiting for the
			// animation or the offset.
			return this.state == eState.WAIT_FOR_QTE_FINISH;
		}
	}

}
