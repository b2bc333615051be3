/*
 * Value type for one point on a followed path: its position, the arrive distance it was built
 * with, and a canRemove flag, which RootMotionWithPathfindingMover sets false only for an array
 * target's extra end point.
 */
using UnityEngine;

namespace SydaVio.Components.Avoiding
{
	public struct Waypoint
	{
		private Vector3 position;

		private float arriveDistance;

		private bool canRemove;

		public Waypoint(Vector3 position, float distance, bool canRemove = true)
		{
			this.position = position;
			arriveDistance = distance;
			this.canRemove = canRemove;
		}

		public float GetArriveDistance()
		{
			return arriveDistance;
		}

		public Vector3 GetPosition()
		{
			return position;
		}

		public void SetPosition(Vector3 position)
		{
			this.position = position;
		}

		public bool CanRemove()
		{
			return canRemove;
		}
	}
}
