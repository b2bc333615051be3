using UnityEngine;
using SydaVio.Core;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	// The player died: the camera rises and turns slowly around the body until the death fade returns it.
	public class CameraDeathAnimation : CameraPositionAnimation
	{
		private const float duration = 4f;
		private const float rise = 6f;
		private const float turn = 40f;
		private float mTime;

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			mTime += Time.deltaTime;
			var progress = Mathf.Clamp01(mTime / duration);
			var focus = GameController.instance.playerEntity.transform.position + CameraEntity.current.targetHeight * Vector3.up;
			// Turns up to 40° around the focus and rises up to 6 units over 4 s. At 2 s that is
			// 20° and 3 units.
			transform.position = focus + Quaternion.Euler(0f, turn * progress, 0f) * (needPosition - focus) + Vector3.up * (rise * progress);
			transform.rotation = Quaternion.LookRotation(focus - transform.position);
			// Never ends on its own.
			return false;
		}
	}
}
