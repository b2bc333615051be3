/*
 * Blends the camera over a timeout from its pose at construction to a target position, while
 * turning it toward a look point that follows a transform. The second constructor derives that
 * position and the look offset from two entities. Update never ends the animation itself.
 */
using UnityEngine;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	public class CameraLookAtAnimated : CameraPositionAnimation
	{
		private Vector3 m_Position;
		private Transform m_Transform;
		private Vector3 m_LookOffset;
		private Vector3 m_OriginalPosition;
		private Quaternion m_OriginalRotation;
		private float m_Timeout;
		private float m_MaxTimeout;

		public CameraLookAtAnimated(Transform originalTransform, Vector3 position, Transform lookTransform, Vector3 lookOffset = default(Vector3), float timeout = 1f)
		{
			m_Position = position;
			m_Transform = lookTransform;
			m_LookOffset = lookOffset;
			m_OriginalPosition = originalTransform.position;
			m_OriginalRotation = originalTransform.rotation;
			m_Timeout = timeout;
			m_MaxTimeout = timeout;
		}

		public CameraLookAtAnimated(Transform originalTransform, GameEntity sourceEntity, GameEntity targetEntity)
		{
			// Height is capped at 4.5 and radius at 1, so large entities don't push the camera far
			// out.
			var height = sourceEntity.height > 4.5f ? 4.5f : sourceEntity.height;
			var radius = sourceEntity.radius > 1.0f ? 1.0f : sourceEntity.radius;
			var distance = (targetEntity.transform.position - sourceEntity.transform.position).magnitude;

			// The camera goes up twice the height and halfway toward the target; a radius of 1
			// puts the two candidates 10 units to either side.
			var mainPos = sourceEntity.transform.position + sourceEntity.transform.up * height * 2 + sourceEntity.transform.forward * (distance / 2);
			var left = mainPos - sourceEntity.transform.right * radius * 10;
			var right = mainPos + sourceEntity.transform.right * radius * 10;
			// Takes whichever side is nearer the current camera, keeping the swing short.
			if (Vector3.Distance(originalTransform.position, left) < Vector3.Distance(originalTransform.position, right))
			{
				m_Position = left;
			}
			else
			{
				m_Position = right;
			}
			m_Transform = sourceEntity.transform;
			m_LookOffset = sourceEntity.transform.forward * (distance / 2) + Vector3.up * height / 3;
			m_OriginalPosition = originalTransform.position;
			m_OriginalRotation = originalTransform.rotation;
			m_Timeout = 0.5f;
			m_MaxTimeout = m_Timeout;
		}

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			var time = Mathf.Clamp01(1f - m_Timeout / m_MaxTimeout);
			transform.position = Vector3.Lerp(m_OriginalPosition, m_Position, time);
			transform.rotation = Quaternion.Lerp(m_OriginalRotation, Quaternion.LookRotation(m_Transform.position + m_LookOffset - transform.position), time);
			// Once time runs out, the timeout is pinned to 0, so the blend holds at the end pose.
			if (m_Timeout > 0f)
			{
				m_Timeout -= Time.deltaTime;
			}
			else
			{
				m_Timeout = 0f;
			}
			return false;
		}
	}
}
