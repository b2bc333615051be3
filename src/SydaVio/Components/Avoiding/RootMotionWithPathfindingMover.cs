/*
 * Extends the root-motion mover so it follows a grid path from the Apex path service instead of
 * heading straight at the target. Each AddTarget stores the stop distance, drops any pending
 * request and queues a BasicPathRequest with this object as requester. The service hands the
 * outcome to ConsumePathResult, which records success or failure and, on completion, rebuilds the
 * waypoint list. Each fixed step, RemoveLastWaypoint drops reached waypoints and Moving points
 * input at the first one left. The inherited OnUpdate turns input into animator values, and
 * UpdatePath asks for a new path when the target has changed. syncLock serialises writes to
 * pendingPathRequest and the rebuild of waypoints.
 */
using System;
using System.Collections.Generic;
using Apex.PathFinding;
using Apex.Services;
using Apex.Units;
using Apex.WorldGeometry;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Components.Avoiding
{
	public class RootMotionWithPathfindingMover : RootMotionMover, INeedPath
	{
		public enum MoverPathResult
		{
			SUCCESS,
			FAIL
		}

		private readonly object syncLock = new object();

		private const float updateTimeoutConstant = 0.1f;

		/// <summary>
		/// Countdown before UpdatePath may request again. UpdatePath sets it to float.MaxValue
		/// while a request is out, and ConsumePathResult restores it to 0.1.
		/// </summary>
		private float updateTimeout = 0.1f;

		private UnitComponent unitComponent;

		private PathOptionsComponent pathOptionsComponent;

		private IPathRequest pendingPathRequest;

		private IGrid grid;

		/// <summary>
		/// Remaining path in order: index 0 is the point being steered toward, and the last is the
		/// path's end.
		/// </summary>
		private List<Waypoint> waypoints;

		/// <summary>
		/// Positions of an array target's transforms, captured at request time; RequestComplete
		/// uses the first one as an extra end waypoint.
		/// </summary>
		private List<Vector3> tmpPoints;

		private bool needRefresh;

		/// <summary>
		/// Stop distance from the last AddTarget, used as the arrive distance for every waypoint
		/// except the path's last.
		/// </summary>
		private float distance;

		public bool isLockBase = true;

		/// <summary>
		/// Last waypoint passed, or the start position; RemoveLastWaypoint measures its reach test
		/// from here.
		/// </summary>
		private Vector3 lastPoint;

		/// <summary>
		/// Fixed height given to request endpoints and to the positions compared in Moving, so only
		/// XZ decides direction.
		/// </summary>
		private float yOffsetTerrain = 50f;

		private MoverPathResult currentPathResult;

		public override void Awake()
		{
			base.Awake();
			needRefresh = false;
			waypoints = new List<Waypoint>();
			tmpPoints = new List<Vector3>();
			unitComponent = GetComponent<UnitComponent>();
			pathOptionsComponent = GetComponent<PathOptionsComponent>();
			currentPathResult = MoverPathResult.SUCCESS;
		}

		public override void OnReset()
		{
			// The grid comes from the current position on each reset. Base Awake calls this
			// override too, so it runs before this class's Awake assigns its fields.
			grid = GridManager.instance.GetGrid(Entity.cachedTransform.position);
			base.OnReset();
		}

		public override void AddTarget(GameObject obj, float mdistance = 0.4f)
		{
			base.AddTarget(obj, mdistance);
			distance = mdistance;
			// The reach reference restarts at the current spot, and the old request is dropped
			// before the new one is queued.
			lastPoint = Entity.cachedTransform.position;
			lock (syncLock)
			{
				pendingPathRequest = null;
			}
			RequestPath(Entity.cachedTransform, currentTarget);
		}

		public override void AddTarget(Transform[] objs, float mdistance = 0.4f)
		{
			base.AddTarget(objs, mdistance);
			distance = mdistance;
			lastPoint = Entity.cachedTransform.position;
			lock (syncLock)
			{
				pendingPathRequest = null;
			}
			RequestPath(Entity.cachedTransform, currentTarget);
		}

		public override void AddTarget(Vector3 target, float mdistance = 0.4f)
		{
			base.AddTarget(target, mdistance);
			distance = mdistance;
			lastPoint = Entity.cachedTransform.position;
			lock (syncLock)
			{
				pendingPathRequest = null;
			}
			RequestPath(Entity.cachedTransform, currentTarget);
		}

		public override void Stop()
		{
			base.Stop();
			lock (syncLock)
			{
				pendingPathRequest = null;
			}
			waypoints.Clear();
		}

		public override bool IsGoodRequest()
		{
			return currentPathResult == MoverPathResult.SUCCESS;
		}

		private void RequestPath(Transform from, MoverTarget to)
		{
			// The path is aimed at the target's GetPriviousPosition value, not at GetPosition.
			RequestPath(from.position, to.GetPriviousPosition());
		}

		private void RequestPath(Vector3 from, Vector3 to)
		{
			// When a path is already being followed, the new one starts 1 unit ahead toward
			// waypoints[0] rather than at the entity itself.
			if (waypoints.Count > 0)
			{
				Vector3 vector = waypoints[0].GetPosition() - Entity.cachedTransform.position;
				vector.y = 0f;
				vector.Normalize();
				from = Entity.cachedTransform.position + vector * 1f;
			}
			// Both ends are put at yOffsetTerrain height before being snapped to free cells.
			from.y = yOffsetTerrain;
			to.y = yOffsetTerrain;
			if (currentTarget is MoverArrayTarget)
			{
				Transform[] points = (currentTarget as MoverArrayTarget).GetPoints();
				tmpPoints.Clear();
				for (int i = 0; i < points.Length; i++)
				{
					tmpPoints.Add(points[i].position);
				}
			}
			lock (syncLock)
			{
				// Both endpoints pass through GetFreePlace, so a blocked start or goal is replaced
				// by a nearby walkable cell when one is found.
				pendingPathRequest = new BasicPathRequest
				{
					from = GetFreePlace(from),
					to = GetFreePlace(to),
					requester = this,
					requesterProperties = unitComponent,
					pathFinderOptions = pathOptionsComponent,
					boundSize = 100f
				};
			}
			// Queued outside the lock, with the priority from the path options component.
			GameServices.pathService.QueueRequest(pendingPathRequest, pathOptionsComponent.pathingPriority);
		}

		private void RequestComplete(PathResult result)
		{
			lock (syncLock)
			{
				waypoints.Clear();
				for (int i = 0; i < result.path.count; i++)
				{
					// Intermediate waypoints use the stop distance; the path's last point gets a
					// tight 0.1.
					waypoints.Add((i != result.path.count - 1) ? new Waypoint(result.path[i].position, distance) : new Waypoint(result.path[i].position, 0.1f));
				}
				if (currentTarget is MoverArrayTarget)
				{
					// An array target ends on its first transform's captured position, with the
					// target's stop distance and canRemove false. It is appended only when it lies
					// more than 0.1 horizontally from the path's end.
					Waypoint item = new Waypoint(tmpPoints[0], currentTarget.GetDistance(), false);
					if (Vector2.Distance(new Vector2(item.GetPosition().x, item.GetPosition().z), new Vector2(waypoints[waypoints.Count - 1].GetPosition().x, waypoints[waypoints.Count - 1].GetPosition().z)) > 0.1f)
					{
						waypoints.Add(item);
					}
				}
			}
		}

		public void ConsumePathResult(PathResult result)
		{
			lock (syncLock)
			{
				// A destination on the player base is refused whatever the status: the result is
				// FAIL, waypoints stay as they were, and the 0.1 s retry timer restarts.
				if (isLockBase && GameController.Service<PlayerBaseService>().IsPositionOnBase(result.originalRequest.to))
				{
					currentPathResult = MoverPathResult.FAIL;
					updateTimeout = 0.1f;
					return;
				}
				// Only Complete rebuilds waypoints. Queued and UndefinedError keep the previous
				// result, and every other status sets FAIL while leaving existing waypoints in
				// place.
				switch (result.status)
				{
				case PathingStatus.Complete:
					currentPathResult = MoverPathResult.SUCCESS;
					RequestComplete(result);
					break;
				case PathingStatus.TimeSliceExpired:
					currentPathResult = MoverPathResult.FAIL;
					break;
				case PathingStatus.ObstructedTimeout:
					currentPathResult = MoverPathResult.FAIL;
					break;
				case PathingStatus.Repathing:
					currentPathResult = MoverPathResult.FAIL;
					break;
				case PathingStatus.Queued:
					break;
				case PathingStatus.WaitingForGraph:
					currentPathResult = MoverPathResult.FAIL;
					break;
				case PathingStatus.Executing:
					currentPathResult = MoverPathResult.FAIL;
					break;
				case PathingStatus.UndefinedError:
					break;
				}
				// Re-arms UpdatePath: after 0.1 s it may ask again if the target has changed.
				updateTimeout = 0.1f;
			}
		}

		public void UpdatePath()
		{
			updateTimeout -= Time.deltaTime;
			// The timer must have run out and currentTarget.HasChanged must be true. currentTarget
			// must be non-null, which OnUpdate checks before calling.
			if (!(updateTimeout > 0f) && currentTarget.HasChanged())
			{
				// Blocks further requests until ConsumePathResult resets the timer.
				updateTimeout = float.MaxValue;
				RequestPath(Entity.cachedTransform.position, currentTarget.GetPriviousPosition());
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (currentTarget == null)
			{
				return;
			}
			if (needRefresh)
			{
				Stop();
				needRefresh = false;
			}
			UpdatePath();
		}

		protected override bool IsTurnComplete()
		{
			if (input.sqrMagnitude > 0.05f && IsHaveTarget())
			{
				// Away from the target, facing is judged against the waypoint input. Within reach,
				// it is judged against the straight line to the target, as the base OnUpdate does
				// when it picks its turn angle in that case.
				if (!IsMoveComplete())
				{
					float num = Vector3.Angle(Entity.cachedTransform.forward, input);
					return num < mistaceAngle;
				}
				float num2 = Vector3.Angle(Entity.cachedTransform.forward, (currentTarget.GetPosition() - Entity.cachedTransform.position).normalized);
				return num2 < mistaceAngle;
			}
			return false;
		}

		/// <summary>
		/// Replaces the base version entirely: input comes from waypoints, not directly from the
		/// target.
		/// </summary>
		public override void OnFixedUpdate()
		{
			if (waypoints == null)
			{
				return;
			}
			// After Stop clears the target, both calls below return at once.
			if (IsComplete())
			{
				Stop();
			}
			RemoveLastWaypoint();
			Moving();
		}

		private void Moving()
		{
			if (waypoints.Count == 0 || !IsHaveTarget())
			{
				return;
			}
			Waypoint waypoint = waypoints[0];
			Vector3 position = waypoint.GetPosition();
			position.y = yOffsetTerrain;
			waypoint.SetPosition(position);
			Vector3 cachedTransform = Entity.cachedTransform.position;
			cachedTransform.y = yOffsetTerrain;
			Vector3 vector = waypoint.GetPosition() - cachedTransform;
			vector.y = 0f;
			vector.Normalize();
			// Standing exactly on the waypoint gives a zero vector, and then the previous input is
			// kept.
			if (!(vector.sqrMagnitude <= 0f))
			{
				input = vector;
			}
		}

		private void RemoveLastWaypoint()
		{
			if (!IsHaveTarget())
			{
				return;
			}
			if (waypoints.Count == 0)
			{
				// With the path empty, steer straight at the target. Unless the config sets
				// "boss", stop once facing within mistaceAngle.
				Vector3 vector = currentTarget.GetPosition() - Entity.cachedTransform.position;
				vector.y = 0f;
				vector.Normalize();
				input = vector;
				float num = Vector3.Angle(Entity.cachedTransform.forward, input);
				if (num < mistaceAngle && !Entity.config.GetBool("boss", false))
				{
					Stop();
				}
				return;
			}
			Vector3 vector2 = waypoints[0].GetPosition() - lastPoint;
			vector2.y = 0f;
			vector2.Normalize();
			Vector3 position = waypoints[0].GetPosition();
			// The distance terms cancel: num2 - num3 equals
			// Entity.GetEffectiveDistanceToVec(position), minus the target radius when this is the
			// final waypoint.
			float num2 = Vector3.Distance(lastPoint, position) - ((waypoints.Count == 1) ? currentTarget.GetRadius() : 0f) - Entity.radius;
			float num3 = num2 - (Entity.GetEffectiveDistanceToVec(position) - ((waypoints.Count == 1) ? currentTarget.GetRadius() : 0f));
			// For example, an intermediate waypoint at effective distance 0.3 passes the 0.4
			// threshold and is dropped. The final waypoint uses the target's own stop distance
			// instead.
			if (Mathf.Abs(num2 - num3) <= ((waypoints.Count == 1) ? currentTarget.GetDistance() : 0.4f))
			{
				lastPoint = waypoints[0].GetPosition();
				waypoints.RemoveAt(0);
			}
			// Once within stopping distance of the target, only the final waypoint is kept, so
			// earlier ones cannot pull the entity back.
			if (IsMoveComplete() && waypoints.Count > 0)
			{
				Waypoint item = waypoints[waypoints.Count - 1];
				waypoints.Clear();
				waypoints.Add(item);
			}
		}

		public Vector3 GetFreePlace(Vector3 from)
		{
			Vector3 result = from;
			// The grid and unitComponent are fetched here if still unset.
			if (grid == null && GridManager.instance != null)
			{
				grid = GridManager.instance.GetGrid(from);
			}
			if (unitComponent == null)
			{
				unitComponent = GetComponent<UnitComponent>();
			}
			// Without a grid, the input point is returned unchanged; it also is when the cell is
			// missing, already walkable, or no walkable neighbour is found.
			if (grid == null)
			{
				return result;
			}
			Cell cell = grid.GetCell(from);
			if (cell != null)
			{
				if (!PathingAStar.CheckWalkable(cell, unitComponent))
				{
					float radius = unitComponent.radius;
					// Scans whole-unit offsets in a square of half-width 3 plus the unit radius, x
					// outer and z inner, and returns the first walkable cell's position. With
					// radius 0.5, both loops run from -3 to 3, testing 48 cells around the centre.
					for (int i = (int)(-3f - radius); i < 3f + radius; i++)
					{
						for (int j = (int)(-3f - radius); j < 3f + radius; j++)
						{
							if (i != 0 || j != 0)
							{
								Cell cell2 = grid.GetCell(new Vector3(from.x + i, yOffsetTerrain, from.z + j));
								if (cell2 != null && PathingAStar.CheckWalkable(cell2, unitComponent))
								{
									return cell2.position;
								}
							}
						}
					}
				}
			}
			return result;
		}

		private void OnDrawGizmos()
		{
			if (waypoints.Count > 0 && IsHaveTarget())
			{
				Color color = Gizmos.color;
				Gizmos.color = Color.red;
				for (int i = 0; i < waypoints.Count; i++)
				{
					// Editor gizmos: each waypoint is drawn at world height, with lines from the
					// entity to the first waypoint and between consecutive ones.
					Vector3 center = new Vector3(waypoints[i].GetPosition().x, GameController.instance.worldFacade.GetHeight(waypoints[i].GetPosition()), waypoints[i].GetPosition().z);
					Gizmos.DrawSphere(center, 0.2f);
				}
				Gizmos.color = Color.blue;
				Gizmos.DrawLine(Entity.cachedTransform.position, new Vector3(waypoints[0].GetPosition().x, GameController.instance.worldFacade.GetHeight(waypoints[0].GetPosition()), waypoints[0].GetPosition().z));
				if (waypoints.Count > 0)
				{
					for (int j = 0; j < waypoints.Count - 1; j++)
					{
						Vector3 vector = new Vector3(waypoints[j].GetPosition().x, GameController.instance.worldFacade.GetHeight(waypoints[j].GetPosition()), waypoints[j].GetPosition().z);
						Vector3 vector2 = new Vector3(waypoints[j + 1].GetPosition().x, GameController.instance.worldFacade.GetHeight(waypoints[j + 1].GetPosition()), waypoints[j + 1].GetPosition().z);
						Gizmos.DrawLine(vector, vector2);
					}
				}
				Gizmos.color = color;
			}
		}
	}
}
