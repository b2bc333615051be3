/*
 * Measures distances between game entities, points and collider shapes in the horizontal xOz
 * plane, ignoring height, and checks whether a position lies on a walkable pathfinding grid cell.
 * Entity-to-entity distance picks one shape model: box colliders first, then capsule collider
 * sets, otherwise each entity as a circle of its radius. The shaped entity is measured against the
 * other entity's position, whose radius is then subtracted, and the entity methods clamp
 * overlapping results to zero.
 */
using System.Linq;
using SydaVio.Core;
using SydaVio.Extensions;
using UnityEngine;
using Apex.WorldGeometry;
using Object = UnityEngine.Object;
using SydaVio.Services;
using SydaVio.Components.Character;
using Apex.Common;

namespace SydaVio.Helpers
{
	public class DistanceHelper
	{
		/// <summary>
		/// Возвращает эффективную дистанцию от сущности до точки v в координатах xOz.
		/// Эффективная дистанция - дистанция от границы сущности до точки v, по прямой xOz, вычисляется как distances(entityXOZ, v) - entity.radii
		/// </summary>
		public static float GetEffectiveDistance(GameEntity entity, Vector3 v)
		{
			var unitPos = new Vector2(entity.cachedTransform.position.x, entity.cachedTransform.position.z);
			var pointPos = new Vector2(v.x, v.z);
			// For example an entity at (0, 0) with radius 1 and a point at (3, 4) give 5 - 1 = 4.
			var distance = (unitPos-pointPos).magnitude;
			var effectiveDistance = distance - entity.radius;
			if (effectiveDistance < 0)
				effectiveDistance = 0f;
			return effectiveDistance;
		}

		/// <summary>
		/// Возвращает эффективную дистанция между двумя сущностями e1 и e2.
		/// </summary>
		/// <param name="e1">Entity 1</param>
		/// <param name="e2">Entity 2</param>
		/// <returns>Distance betweent e1 and e2</returns>
		public static float GetEffectiveDistance(GameEntity e1, GameEntity e2)
		{
			var e1Box = e1.cBoxShapeContainer;
			var e2Box = e2.cBoxShapeContainer;

			// If both entities have box containers only e1's boxes are used, and e2 is treated as
			// a point with a radius.
			if (e1Box != null || e2Box != null)
			{
				GameEntity other;
				BoxCollider[] boxes;
						
				if (e1Box != null)
				{
					other = e2;
					boxes = e1Box.boxShapes;
				}
				else 
				{
					other = e1;
					boxes = e2Box.boxShapes;
				}

				// Starting at float.MaxValue lets the smallest distance over the non-null boxes
				// win; if every box is null the result stays near float.MaxValue after the radius
				// is subtracted.
				var distance = float.MaxValue;
				for (var i=0; i < boxes.Length; i++)
				{
					if (boxes[i] == null)
						continue;
					var dist = GetDistanceBetweenPointAndBoxCollider(other.cachedTransform.position, boxes[i]);
					if (dist < distance) distance = dist;
				}

				distance -= other.radius;
				return distance > 0f ? distance : 0f;
			} else {
				// Capsule sets are used only when neither entity has a box container.
				var e1Capsule = e1.cCapsuleShapeContainer;
				var e2Capsule = e2.cCapsuleShapeContainer;

				if(e1Capsule != null || e2Capsule != null) {
					GameEntity other;
					CapsuleCollider[] capsules;
					
					if (e1Capsule != null)
					{
						other = e2;
						capsules = e1Capsule.shapes;
					}
					else 
					{
						other = e1;
						capsules = e2Capsule.shapes;
					}

					var distance = float.MaxValue;
					for (var i=0; i < capsules.Length; i++)
					{
						if (capsules[i] == null)
							continue;
						// The point-to-capsule distance is negative when the position is inside a
						// capsule; the clamp below then turns the result into 0.
						var dist = GetDistanceBetweenPointAndCapsule(other.cachedTransform.position, capsules[i]);
						if (dist < distance) distance = dist;
					}

					distance -= other.radius;
					return distance > 0f ? distance : 0f;
				} else
					return GetDistanceBetweenTwoCapsules(e1, e2);
			}
		}

		public static float GetDistanceBetweenTwoCapsules(GameEntity e1, GameEntity e2)
		{
			// The capsule offset is moved to world space before the height is zeroed, so the
			// transform's rotation and scale shift the circle centre.
			var e1Pos = e1.cachedTransform.TransformPoint(e1.capsuleOffset);
			var e2Pos = e2.cachedTransform.TransformPoint(e2.capsuleOffset);
			e1Pos.y = 0;
			e2Pos.y = 0;
			var distance = Vector3.Distance(e1Pos, e2Pos) - e1.radius - e2.radius;
			if (distance < 0f)
				return 0f;
			return distance;
		}

		public static float GetDistanceBetweenPointAndCapsule( Vector3 point, CapsuleCollider shape )
		{
			if( shape == null )
			{
				Debug.LogError( "GetDistanceBetweenPointAndCapsule:shape == null" );
				return float.MaxValue;
			}

			Vector2 p = new Vector2( point.x, point.z );//точка измерения расстояния
			if( shape.transform == null )
			{
				Debug.LogError( "GetDistanceBetweenPointAndCapsule:shape.transform == null" );
				return float.MaxValue;
			}
			Vector3 capsuleCenter = shape.transform.TransformPoint( shape.center );//центр карсулы
			Vector2 p1 = new Vector2( capsuleCenter.x, capsuleCenter.z );//координата точки капсулы в xOz
			// Only the capsule's centre and radius are used, so it is treated as a circle in xOz
			// and the result is negative inside that circle.
			float distance = Vector2.Distance( p, p1 ) - shape.radius;

			return distance;
		}

		/// <summary>
		/// Returns distance between box collider and point
		/// </summary>
		/// <param name="point">Point</param>
		/// <param name="box">Box Collider</param>
		/// <returns>distance</returns>
		public static float GetDistanceBetweenPointAndBoxCollider(Vector3 point, BoxCollider box)
		{
			var unitPos = new Vector2(point.x, point.z);
			// Corners are built in the box's local space from its centre and size on x and z, then
			// moved to world space with local y 0.
			var corners = new [] {
				new Vector2(box.center.x - box.size.x/2f, box.center.z - box.size.z/2f),
				new Vector2(box.center.x + box.size.x/2f, box.center.z - box.size.z/2f),
				new Vector2(box.center.x + box.size.x/2f, box.center.z + box.size.z/2f),
				new Vector2(box.center.x - box.size.x/2f, box.center.z + box.size.z/2f)
			};
			
			for (var i=0; i < corners.Length; i++)
			{
				var globalPoint = box.transform.TransformPoint(corners[i].x, 0, corners[i].y);
				corners[i] = new Vector2(globalPoint.x, globalPoint.z);
			}

			// The distance starts at the first corner and is lowered by each edge; edge 0 joins
			// the last corner to the first to close the rectangle. A point inside the rectangle
			// still gets its distance to the nearest edge, not 0.
			var distance = Vector2.Distance(new Vector2(corners[0].x, corners[0].y), unitPos);
			for (var i = 0; i < corners.Length; i++)
			{
				float resultDist;
				if (i == 0)
					resultDist = MinimalDistanceFromPointToSegment(corners[i], corners[corners.Length-1], unitPos);
				else
					resultDist = MinimalDistanceFromPointToSegment(corners[i], corners[i-1], unitPos);
				
				if (resultDist < distance)
					distance = resultDist;
			}
			
			return distance;
		}

		/// <summary>
		/// Return minimal distance from point to segment
		/// </summary>
		/// <param name="v">Start of Segment</param>
		/// <param name="w">End of Segment</param>
		/// <param name="p">Point</param>
		/// <returns>Distance from point to segment</returns>
		public static float MinimalDistanceFromPointToSegment(Vector2 v, Vector2 w, Vector2 p)
		{
			var segSqrLength = (v-w).sqrMagnitude;
			
			// A zero-length segment would divide by zero below, so it is treated as the point v.
			if (segSqrLength == 0)
				return Vector2.Distance(p, v);
			
			// t is the projection of p as a fraction of the segment: for v (0,0), w (4,0), p
			// (2,3), t = 8/16 = 0.5, the projection is (2,0) and the result is 3; t below 0 or
			// above 1 falls back to the nearer endpoint.
			var t = Vector2.Dot(p - v, w - v) / segSqrLength;

			if (t < 0)
				return Vector2.Distance(p, v);
			if (t > 1)
				return Vector2.Distance(p, w);

			var projection = v + (t * (w - v));
			return Vector2.Distance(p, projection);
		}

		public static Vector2 GetClosestPointOnLineSegment(Vector2 A, Vector2 B, Vector2 P)
		{
		    var AP = P - A;
		    var AB = B - A;
			
			var ab2 = AB.sqrMagnitude;
			if (ab2 == 0)
				return A;
			var ap = Vector2.Dot(AP, AB);

			// Same projection as MinimalDistanceFromPointToSegment, but the clamped point itself
			// is returned: A (0,0), B (4,0), P (5,1) gives t = 1.25 and returns B.
			var t = ap / ab2;

			if (t < 0)
				return A;
			if (t > 1)
				return B;
			return A + AB * t;
		}

		public static bool IsAvaliblePlace(Vector3 position)
		{
			// The given height is replaced by a fixed y of 50 for both the grid and the cell
			// lookup, so only x and z of the position matter.
			var grid = GridManager.instance.GetGrid(new Vector3(position.x, 50f, position.z));
			if (grid == null)
				return false;
			var cell = grid.GetCell(new Vector3(position.x, 50f, position.z));
			// A position with no grid or no cell counts as unavailable.
			return cell != null && cell.isWalkable(Apex.Common.AttributeMask.All);
		}
	}
}
