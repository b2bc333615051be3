/*
 * Holds the camera at the pose it is given while raising the Blur component's blurSize from 0 to 1
 * over blurTime of unscaled time, so the blur grows even while the game is paused. Update never
 * reports done, so the animation lasts until it is replaced or returned, and Stop turns the blur
 * off.
 */
using UnityEngine;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	// Behind a paused game's windows: the camera holds its place while the picture blurs in.
	public class CameraBlurAnimation : CameraPositionAnimation
	{
		private const float blurTime = 0.25f;
		private Blur blurComponent;

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			transform.position = needPosition;
			transform.rotation = needRotation;
			blurComponent.blurSize = Mathf.Clamp01(blurComponent.blurSize + Time.unscaledDeltaTime / blurTime);
			return false;
		}

		public override void Start()
		{
			base.Start();
			blurComponent = CameraEntity.current.GetComponent<Blur>();
			blurComponent.enabled = true;
			blurComponent.blurSize = 0f;
		}

		public override void Stop()
		{
			base.Stop();
			blurComponent.enabled = false;
		}
	}
}
