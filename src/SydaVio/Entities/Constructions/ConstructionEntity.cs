/*
 * Gives constructions their path-blocking footprint: either one radius lock on the entity or one
 * sized lock per DynamicObstacleMarker found under it. Awake builds a child obstacle per marker,
 * OnReset applies the locks, and PreDestroy releases them.
 */
using System.Collections.Generic;
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.Services;
using Assets.Scripts.goliath.core.utils;

namespace SydaVio.Entities.Constructions
{
	public class ConstructionEntity : GameEntity
	{
		private List<DynamicObstacleMarker> dynamicObstacleMarkers = new List<DynamicObstacleMarker>();

		private List<Transform> dynamicObstacles = new List<Transform>();
		public override void Awake ()
		{
			base.Awake ();
			InitDynamicObstacles ();
		}
		
		private void InitDynamicObstacles ()
		{
			dynamicObstacleMarkers.AddRange (gameObject.GetDynamicObstacleMarkerComponentsRecursively ());
			if (dynamicObstacleMarkers.Count > 0) {
				for (int i = 0; i < dynamicObstacleMarkers.Count; i++) {
					GameObject obstacle = new GameObject ("dynamicObstacle" + i);
					obstacle.transform.parent = cachedTransform;
					// Markers with useNativeLocalPosition keep their own local position; otherwise
					// offset x and y map to local x and z, so offset (2, 3) places the obstacle at
					// (2, 0, 3).
					obstacle.transform.localPosition = (dynamicObstacleMarkers [i].useNativeLocalPosition ? dynamicObstacleMarkers [i].transform.localPosition : new Vector3 (dynamicObstacleMarkers [i].offset.x, 0f, dynamicObstacleMarkers [i].offset.y));
					obstacle.transform.LockPathBySize (true, dynamicObstacleMarkers [i].size.x, dynamicObstacleMarkers [i].size.y, dynamicObstacleMarkers [i].sensitivity);
					dynamicObstacles.Add (obstacle.transform);
				}
			}
		}
		
		public override void OnReset ()
		{
			// The radius lock uses the entity radius and GetSensitivity, and applies only when
			// path locking is on and no marker exists.
			if (IsLockPath () && dynamicObstacleMarkers.Count == 0) {
				cachedTransform.LockPathByRadius (true, radius, GetSensitivity ());
			}
			// Obstacles and markers pair by index, as each obstacle was made from the marker at
			// the same position.
			if (dynamicObstacles.Count > 0 && dynamicObstacleMarkers.Count > 0 && dynamicObstacles.Count == dynamicObstacleMarkers.Count) {
				for (int i = 0; i < dynamicObstacles.Count; i++) {
					dynamicObstacles [i].LockPathBySize (true, dynamicObstacleMarkers [i].size.x, dynamicObstacleMarkers [i].size.y, dynamicObstacleMarkers [i].sensitivity);
				}
			}
			base.OnReset ();
		}
		
		public override void PreDestroy ()
		{
			if (dynamicObstacles.Count > 0 && dynamicObstacleMarkers.Count > 0 && dynamicObstacles.Count == dynamicObstacleMarkers.Count) {
				for (int i = 0; i < dynamicObstacles.Count; i++) {
					dynamicObstacles [i].LockPathBySize (false, dynamicObstacleMarkers [i].size.x, dynamicObstacleMarkers [i].size.y, 1f);
				}
			}
			// InitDynamicObstacles creates one obstacle per marker, so an empty obstacle list
			// means the radius lock from OnReset is the one to release.
			if (IsLockPath () && dynamicObstacles.Count == 0) {
				cachedTransform.LockPathByRadius (false, 0f, 1f);
			}
		}
		
		public virtual bool IsLockPath ()
		{
			if (config != null) {
				return config.GetBool ("lockPath", true);
			}
			return false;
		}
		
		public virtual float GetSensitivity ()
		{
			return 1f;
		}
	}
}
