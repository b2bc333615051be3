/*
 * Holds the camera at a position and rotation fixed at construction, overwriting the transform
 * every frame and ignoring the requested pose; Update always returns false, so the animation never
 * ends itself.
 */
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Main.Services;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	internal class CameraFixPositionAnimation : CameraPositionAnimation
	{
		private Vector3 position;
		private Quaternion rotation;

		public CameraFixPositionAnimation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			transform.position = position;
			transform.rotation = rotation;
			return false;
		}
	}
}
