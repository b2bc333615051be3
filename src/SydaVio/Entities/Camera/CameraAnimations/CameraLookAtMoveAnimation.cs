/*
 * Blends the camera over a timeout from its pose at construction toward a point fixed in a target
 * transform's local space, turning toward another local point. Both points are recomputed every
 * frame, so the camera follows the target as it moves. Update never ends the animation itself.
 */
using UnityEngine;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	public class CameraLookAtMoveAnimation : CameraPositionAnimation
	{
		private Transform m_TargetTransform;
		private Vector3 m_TargetTransformOffset;
		private Vector3 m_LookOffset;
		private Vector3 m_OriginalPosition;
		private Quaternion m_OriginalRotation;
		private Transform m_CameraTransform;
		private float m_Timeout;
		private float m_MaxTimeout;


		public CameraLookAtMoveAnimation(Transform cameraTransform, Transform targetTransform, Vector3 targetOffset, Vector3 lookOffset, float timeout = 1f)
		{
			m_TargetTransform = targetTransform;
			m_TargetTransformOffset = targetOffset;
			m_CameraTransform = cameraTransform;
			m_LookOffset = lookOffset;
			m_OriginalPosition = m_CameraTransform.position;
			m_OriginalRotation = m_CameraTransform.rotation;
			m_Timeout = timeout;
			m_MaxTimeout = timeout;
		}

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			var time = Mathf.Clamp01(1f - m_Timeout / m_MaxTimeout);
			// TransformPoint applies the target's position, rotation and scale, so both offsets
			// are in its local axes.
			var target = m_TargetTransform.TransformPoint(m_TargetTransformOffset);
			var lookTarget = m_TargetTransform.TransformPoint(m_LookOffset);

			transform.position = Vector3.Lerp(m_OriginalPosition, target, time);
			transform.rotation = Quaternion.Lerp(m_OriginalRotation, Quaternion.LookRotation(lookTarget - transform.position), time);

			if (m_Timeout > 0f)
			{
				m_Timeout -= Time.deltaTime;
			}
			else
			{
				// Pinned at 0 after expiry, which leaves the camera locked to the moving target.
				m_Timeout = 0f;
			}
			return false;
		}
	}
}
