/*
 * Samples the clip on the target object each frame at the elapsed game time, ignores the pose the
 * camera offers, and reports done once the clip's length is reached.
 */
using System;
using UnityEngine;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	// Plays a cutscene clip on the camera object, then calls its finish callback.
	public class CameraCutsceneAnimation : CameraPositionAnimation
	{
		private AnimationClip clip;
		private Action finishCallback;
		private GameObject target;
		private float time;

		public CameraCutsceneAnimation(AnimationClip clip, Action finishCallback, GameObject target)
		{
			this.clip = clip;
			this.finishCallback = finishCallback;
			this.target = target;
		}

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			time += Time.deltaTime;
			if (clip != null)
			{
				clip.SampleAnimation(target, Mathf.Min(time, clip.length));
				if (time < clip.length)
				{
					return false;
				}
			}
			// The callback is cleared before it runs, so it fires at most once; with a null clip
			// it fires on the first Update.
			Action callback = finishCallback;
			finishCallback = null;
			if (callback != null)
			{
				callback();
			}
			return true;
		}
	}
}
