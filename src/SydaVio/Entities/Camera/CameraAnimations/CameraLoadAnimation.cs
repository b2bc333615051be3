/*
 * Drops the camera into place after a load. Start lifts the camera 5 units, pauses the game and
 * turns blur fully on. Update lerps the camera from 3 units above the requested position down to
 * it while fading the blur out over 1.5 seconds, aims at the player plus targetHeight, and returns
 * true when time is up. Stop turns the blur off and unpauses.
 */
using UnityEngine;
using SydaVio.Core;

namespace SydaVio.Entities.Camera.CameraAnimations
{

	public class CameraLoadAnimation : CameraPositionAnimation
	{
		private float mTimeout;
		private float mMaxTimeout;
		private Vector3 mDefaultPosition;
		private Quaternion mDefaultRotation;
		private Blur blurComponent;

		public CameraLoadAnimation()
		{
			mTimeout = 1.5f;
			mMaxTimeout = 1.5f;
		}

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			mTimeout -= Time.deltaTime;

			// For example, 0.75 s in, progress is 0.5: the camera is 1.5 units above and the blur
			// is 0.5.
			var progress = Mathf.Clamp01(1f - mTimeout / mMaxTimeout);
			transform.position = Vector3.Lerp(needPosition + Vector3.up * 3f, needPosition, (progress));
			blurComponent.blurSize = Mathf.Lerp(1.0f, 0f, (progress));
			mDefaultRotation = Quaternion.LookRotation(GameController.instance.playerEntity.transform.position + CameraEntity.current.targetHeight * Vector3.up - transform.position);
			transform.rotation = mDefaultRotation;
			return (mTimeout <= 0f);
		}

		public override void Start()
		{
			base.Start();
			mDefaultPosition = CameraEntity.current.transform.position + Vector3.up * 5.0f;
			CameraEntity.current.transform.position = mDefaultPosition;
			GameController.Pause(true);
			blurComponent = CameraEntity.current.GetComponent<Blur>();
			blurComponent.enabled = true;
			blurComponent.blurSize = 1f;
		}

		public override void Stop()
		{
			base.Stop();
			blurComponent.enabled = false;
			GameController.Pause(false);
		}
	}

}
