/*
 * Snaps the camera to the requested pose every frame and, while active, applies a narrow depth of
 * field (focal size 1, aperture 50), which Stop clears through ResetEffects.
 */
using UnityEngine;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	public class CameraInteractAnimation : CameraPositionAnimation
	{
		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			transform.position = needPosition;
			transform.rotation = needRotation;
			return false;
		}

		public override void Start()
		{
			base.Start();
			var dof = CameraEntity.current.GetComponent<DepthOfFieldScatter>();
			dof.focalSize = 1;
			dof.aperture = 50f;
		}

		public override void Stop()
		{
			base.Stop();
			CameraEntity.current.ResetEffects();
		}
	}
}
