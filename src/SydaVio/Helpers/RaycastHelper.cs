/*
 * Spatial query helpers. Screen points become camera rays that either hit the Terrain layer or
 * pick an entity, and world queries go through GameController's worldTree or Physics casts. Hits
 * are mapped back to GameEntity objects, following a ProxyCollider to its parent where present.
 * Cast results are sorted by the distance of each hit's transform from the ray origin, so the
 * nearest entity comes first. GetEntitiesInRadiusByTypes shares one static list between calls.
 */
using SydaVio.Extensions;
using SydaVio.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;
using System;
using SydaVio.Entities.Camera;

namespace SydaVio.Helpers
{

	public static class RaycastHelper
	{
		/// <summary>
		/// Scratch list reused by GetEntitiesInRadiusByTypes so no list is allocated per query; its
		/// contents only mean something during that call.
		/// </summary>
		static List<GameEntity> _queryCache = new List<GameEntity>(1024);

		public static bool IsPointerOverUI()
		{
			return EventSystem.current.IsPointerOverGameObject();
		}

		public static void RaycastScreenBounds(out Vector3 topLeft, out Vector3 topRight, out Vector3 bottomLeft, out Vector3 bottomRight)
		{
			// Screen coordinates start at the bottom-left, so zero is the bottom-left corner; a
			// corner that misses the terrain comes back as Vector3.zero.
			bottomLeft = RaycastTerrain(Vector3.zero);
			bottomRight = RaycastTerrain(Vector3.right * Screen.width);

			topLeft = RaycastTerrain(Vector3.up * Screen.height);
			topRight = RaycastTerrain(Vector3.right * Screen.width + Vector3.up * Screen.height);
		}

		public static void RaycastScreenMiddles(out Vector3 left, out Vector3 right, out Vector3 bottom, out Vector3 top)
		{
			left = RaycastTerrain(Vector3.up * 0.5f * Screen.height);
			right = RaycastTerrain(Vector3.right * Screen.width + Vector3.up * 0.5f * Screen.height);

			top = RaycastTerrain(Vector3.up * Screen.height + Vector3.right * Screen.width * 0.5f);
			bottom = RaycastTerrain(Vector3.right * Screen.width * 0.5f);
		}
        
		public static UnityEngine.Vector3 RaycastTerrainWorld(UnityEngine.Vector3 position)
		{
			// Casts straight down from a world position with no length limit against Terrain only;
			// a miss returns Vector3.zero.
			UnityEngine.Ray myRay = new UnityEngine.Ray(position, Vector3.down);
			UnityEngine.RaycastHit hit = new UnityEngine.RaycastHit();
			UnityEngine.Vector3 target = UnityEngine.Vector3.zero;

			if (UnityEngine.Physics.Raycast(myRay, out hit, float.MaxValue, 1 << UnityEngine.LayerMask.NameToLayer("Terrain")))
				target = hit.point;

			return target;
		}

		/// <summary>
		/// Ray cast only for terrain layer
		/// </summary>
		public static UnityEngine.Vector3 RaycastTerrain(UnityEngine.Vector3 position)
		{
			UnityEngine.Ray myRay = CameraEntity.mainCamera.ScreenPointToRay(position);
			UnityEngine.RaycastHit hit = new UnityEngine.RaycastHit();
			UnityEngine.Vector3 target = UnityEngine.Vector3.zero;

			if (UnityEngine.Physics.Raycast(myRay, out hit, float.MaxValue, 1 << UnityEngine.LayerMask.NameToLayer("Terrain")))
				target = hit.point;

			return target;
		}

		public static UnityEngine.GameObject RaycastTargetEntity(UnityEngine.Vector3 position)
		{
			// The mask keeps every layer except the listed ones, so adding a layer to this list
			// stops it from being picked.
			int mask = ~(
				 1 << UnityEngine.LayerMask.NameToLayer("Terrain") |
				 1 << UnityEngine.LayerMask.NameToLayer("Player") |
				 1 << UnityEngine.LayerMask.NameToLayer("Hero") |
				 1 << UnityEngine.LayerMask.NameToLayer("Ignore Raycast") |
				 1 << UnityEngine.LayerMask.NameToLayer("FrustumCamera") |
				 1 << UnityEngine.LayerMask.NameToLayer("FrustumEntity"));

			UnityEngine.Ray myRay = CameraEntity.mainCamera.ScreenPointToRay(position);
			UnityEngine.RaycastHit hit = new UnityEngine.RaycastHit();

			if (UnityEngine.Physics.Raycast(myRay, out hit, float.PositiveInfinity, mask))
			{
				var p = hit.transform.gameObject.GetComponent<ProxyCollider>();
				// A ProxyCollider redirects the hit to its parent transform, so the parent's
				// object is returned instead of the collider's.
				UnityEngine.Transform main = p != null ? p.GetParrent() : hit.transform;

				return main.gameObject;
			}

			return null;
		}

		public static GameEntity[] GetEntitiesInRadius(Vector3 position, float radius)
		{
			return GameController.instance.worldTree.Query(position, radius).ToArray();
		}

		public static GameEntity[] GetEntitiesInRadiusByTypes(this Vector3 position, IEnumerable<string> types, float radius)
		{
            _queryCache.Clear();
            _queryCache.AddRange(GameController.instance.worldTree.Query(position, radius));
		
			// The array is sized for the case where every entity is kept, then shrunk with
			// Array.Resize; e.g. 10 queried with 3 enabled and of a matching type gives a length-3
			// array.
			GameEntity[] array = new GameEntity[_queryCache.Count];

			int pairs = 0;

            for (int i = 0; i < _queryCache.Count; i++)
            {
				if(InteractionHelper.IsEnable(_queryCache[i]) && _queryCache[i].CheckTypes(types))
				{
					array[pairs] = _queryCache[i];
					pairs ++;
				}
            }

            Array.Resize(ref array, pairs);

			return array;
		}

		public static GameEntity GetEntityOnRay(UnityEngine.Ray ray, float distance)
		{
			var hits = Physics.RaycastAll(ray, distance);

			// RaycastAll gives no set order, so hits are sorted by distance, and the first hit
			// with a GameEntity is returned.
			hits = hits.OrderBy(x => Vector3.Distance(x.transform.position, ray.origin)).ToArray();

			for (int i = 0; i < hits.Length; i++)
			{
                var ge = hits[i].collider.gameObject.GetGameEntity();
                
				if (ge != null)
					return ge;
			}

			return null;
		}

		public static GameEntity[] GetEntitiesOnSphereRay(UnityEngine.Ray ray, float distance, float radius, GameEntity ignoreEntity, float dotValueFilter = -2f)
		{
			var list = new List<GameEntity>();
			var hits = Physics.SphereCastAll(ray, radius, distance);

			hits = hits.OrderBy(x => Vector3.Distance(x.transform.position, ray.origin)).ToArray();

			foreach (var hit in hits)
			{
				var ge = hit.transform.gameObject.GetGameEntity();

				if (ge != null && ge != ignoreEntity)
				{
					var isSight = true;

					// Any value above -2 turns on the facing filter, and the default -2 leaves it
					// off.
					if (dotValueFilter > -2f)
					{
						// Height is flattened but forw is not normalized, so the dot grows with
						// horizontal distance; e.g. direction (0,0,1) gives 3 for an entity 3
						// units ahead and -3 for one 3 units behind.
						var forw = ge.transform.position - ray.origin;
						forw.y = 0f;
						isSight = Vector3.Dot(ray.direction, forw) > dotValueFilter;
					}

					if (isSight)
						list.Add(ge);
				}
			}

			return list.ToArray();
		}

		public static GameEntity GetEntityOnSphereRay(UnityEngine.Ray ray, float distance, float radius, GameEntity ignoreEntity, float dotValueFilter = -2f)
		{
			// Draws the ray in the Scene view for one second.
			Debug.DrawRay(ray.origin, ray.direction, Color.green, 1.0f);

			var hits = Physics.SphereCastAll(ray, radius, distance);

			hits = hits.OrderBy(x => Vector3.Distance(x.transform.position, ray.origin)).ToArray();

			foreach (var hit in hits)
			{
				var ge = hit.transform.gameObject.GetGameEntity();

				if (ge != null && ge != ignoreEntity)
				{
					var isSight = true;

					if (dotValueFilter > -2f)
					{
						var forw = ge.transform.position - ray.origin;
						forw.y = 0f;
						isSight = Vector3.Dot(ray.direction, forw) > dotValueFilter;
					}

					if (isSight)
						return ge;
				}
			}

			return null;
		}

		/// <summary>
		/// Получаем сущность под курсором на позиции position + учет радиуса
		/// </summary>
		public static GameEntity RaycastTargetEntityWithRadius(UnityEngine.Vector3 position, float radius)
		{
			// Tries an exact ray pick first and falls back to a sphere cast of the given radius
			// when that ray hits nothing.
			var go = RaycastTargetEntity(position);

			if (go != null)
				return go.GetGameEntity();
			else
			{
				// Unlike RaycastTargetEntity's mask, this one doesn't exclude the Hero layer, so
				// Hero objects can be hit by the sphere cast.
				int mask = ~(
				 1 << UnityEngine.LayerMask.NameToLayer("Terrain") |
				 1 << UnityEngine.LayerMask.NameToLayer("Player") |
				 1 << UnityEngine.LayerMask.NameToLayer("Ignore Raycast") |
				 1 << UnityEngine.LayerMask.NameToLayer("FrustumCamera") |
				1 << UnityEngine.LayerMask.NameToLayer("FrustumEntity"));

				UnityEngine.RaycastHit hit = new UnityEngine.RaycastHit();
				if (UnityEngine.Physics.SphereCast(CameraEntity.mainCamera.ScreenPointToRay(position), radius, out hit, float.PositiveInfinity, mask))
				{
					UnityEngine.Transform main;
					var p = hit.transform.gameObject.GetComponent<ProxyCollider>();
					if (p != null)
						main = p.GetParrent();
					else
						main = hit.transform;

					return main.gameObject.GetGameEntity();
				}
				else
					return null;
			}
		}

		public static bool Raycast(GameEntity source, Vector3 direction, float distance)
		{
			// The ray starts half the entity's height above its position.
			var pos = source.transform.position;
			pos.y += source.height / 2;

			// Big and Default layers are ignored; true means nothing else blocks the path within
			// distance.
			int mask = ~(1 << LayerMask.NameToLayer("Big") | 1 << LayerMask.NameToLayer("Default"));
			RaycastHit hit;

			if (Physics.Raycast(new Ray(pos, direction), out hit, distance, mask))
			{
				return false;
			}
			else
				return true;
		}
	}

}
