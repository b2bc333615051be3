/*
 * Turns the camera toward a point captured once at construction (target position plus offset) and
 * leaves the camera position untouched, so later movement of the target transform is not followed.
 */
using UnityEngine;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	public class CameraLookAtStaticAnimation : CameraPositionAnimation
	{
		private Vector3 m_TargetTransform;
		private Vector3 m_LookOffset;

		public CameraLookAtStaticAnimation(Transform targetTransform, Vector3 lookOffset)
		{
			m_TargetTransform = targetTransform.position;
			m_LookOffset = lookOffset;
		}

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			transform.rotation = Quaternion.LookRotation(m_TargetTransform + m_LookOffset - transform.position);
			return false;
		}
	}
}
