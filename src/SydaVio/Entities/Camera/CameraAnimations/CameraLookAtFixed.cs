/*
 * Places the camera beside a segment between two points, pushed out along a horizontal
 * perpendicular by distance and raised by height, looking at the segment's midpoint.
 */
using UnityEngine;

namespace SydaVio.Entities.Camera.CameraAnimations
{
	public class CameraLookAtFixed : CameraPositionAnimation
	{
		private Vector3 m_TargetTransform;
		private Vector3 targetEnd;
		private Vector3 middle;
		private Vector3 perpVector;

		private float distance;
		private float height;

		public CameraLookAtFixed(Vector3 targetTransform, Vector3 targetEnd, float distance, float height, float middleOffset)
		{
			m_TargetTransform = targetTransform;
			this.targetEnd = targetEnd;
			// Crossing with up gives a horizontal perpendicular; a vertical or zero-length segment
			// gives a zero vector.
			perpVector =
				UnityEngine.Vector3.Cross(targetTransform - targetEnd, new UnityEngine.Vector3(0.0f, 10.0f, 0.0f)).
					normalized;
			// A middleOffset of 2 gives the midpoint and 4 gives a quarter of the way; it must not
			// be 0.
			middle = m_TargetTransform + (targetEnd - m_TargetTransform) / middleOffset;
			this.distance = distance;
			this.height = height;
		}

		public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
		{
			transform.position = middle + perpVector * distance;
			transform.position = new Vector3(transform.position.x, transform.position.y + height, transform.position.z);
			transform.rotation = Quaternion.LookRotation(m_TargetTransform + (targetEnd - m_TargetTransform) / 2 - transform.position);
			return false;
		}
	}
}
