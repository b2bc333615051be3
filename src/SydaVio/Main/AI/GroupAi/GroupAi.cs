/*
 * Keeps two rings of MovePoint slots around the owning entity and hands free slots to other
 * entities that want to approach it. The inner ring sits at the configured begin distance and the
 * outer ring at the configured horner distance, with one slot per groupWaypointAngle step. Awake
 * builds both rings once. GetWay, GetAttackPlace and GetAngryRunPace each first release any slot
 * the caller already holds, then reserve the nearest free slot that passes a walkability check.
 * OnUpdate moves every slot with the owner each frame and frees slots whose holder no longer
 * qualifies.
 */
using System;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Components;
using SydaVio.BTrees;
using Apex.WorldGeometry;
using Apex.PathFinding;
using Apex.Common;
using SydaVio.Main.Helpers;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Helpers;


namespace SydaVio.Main.AI.GroupAi
{
	public class GroupAi : BaseComponent
	{
		/// <summary>
		/// Inner ring; a slot and the outer slot at the same index share one rotation in angles.
		/// </summary>
		MovePoint[]             waypointPlaces;
		MovePoint[]             hornerAttackPlaces;
		/// <summary>
		/// Per-slot yaw rotations, reused by OnUpdate to reposition both rings without recomputing
		/// them.
		/// </summary>
		Quaternion[]            angles;



		/// <summary>
		/// Fallback values for the groupWaypointAngle, groupWaypointDistanceBegin and
		/// groupWaypointDistanceHorner config keys.
		/// </summary>
		const float angle = 45f;
		const float dist2 = 8f;
		const float dist3 = 18f;

		public override void Awake()
		{
			base.Awake();

			InitPoints();
		} 

		void InitPoints()
		{
			// The slot count is 360 divided by the step, truncated; with the default 45 this gives
			// 8 slots at 0, 45, …, 315 degrees.
			int size = (int)(360f / Entity.config.GetFloat("groupWaypointAngle", angle)); // 8;
			waypointPlaces = new MovePoint[size];
			hornerAttackPlaces = new MovePoint[size];


			angles = new Quaternion[size];


			for(int i = 0; i < size; i++)
			{
				//place


				GameObject go = new GameObject();

				angles[i] = Quaternion.Euler(0, i * Entity.config.GetFloat("groupWaypointAngle", angle), 0);
				// The slot is placed on a ray from the owner: the step's yaw is applied to
				// forward, the ray is scaled by the ring distance and offset by the owner's
				// position.
				go.transform.position = angles[i] * (Vector3.forward * Entity.config.GetFloat("groupWaypointDistanceBegin", dist2)) + Entity.cachedTransform.position;
				// Parenting to the owner keeps the helper objects under it in the hierarchy;
				// OnUpdate still rewrites their world positions every frame.
				go.transform.parent = base.transform;
				go.name = "waypoint" + i;
				go.tag = "HelpTools";

				waypointPlaces[i] = go.AddComponent<MovePoint>();


				//horner
				GameObject goHorner = new GameObject();

				goHorner.transform.position = angles[i] * (Vector3.forward * Entity.config.GetFloat("groupWaypointDistanceHorner", dist3)) + Entity.cachedTransform.position;
				goHorner.transform.parent = base.transform;
				goHorner.name = "waypointHorner" + i;
				goHorner.tag = "HelpTools";

				hornerAttackPlaces[i] = goHorner.AddComponent<MovePoint>();
			}



		}

		public float GetDistance()
		{
			return Entity.config.GetFloat("groupWaypointDistanceBegin", dist2);
		}

		/// <summary>
		/// Returns the owner plus the chosen slot's object, or the owner alone when that slot fails
		/// IsWalkable; it returns null when no slot is free. In both non-null cases the slot is
		/// reserved for the caller.
		/// </summary>
		public GameObject[] GetWay(GameEntity entity)
		{
			for(int i = 0; i < waypointPlaces.Length; i++)
			{
				if(waypointPlaces[i].GetEnemy() != null && waypointPlaces[i].GetEnemy().gameObject == entity.gameObject)
				{
					waypointPlaces[i].SetEnemy(null);
				}
			}




			int size = (int)(360f / Entity.config.GetFloat("groupWaypointAngle", angle)); // 8;
			int best = -1;
			float currentDistance = 1000000;
			for(int i = 0; i < size; i++)
			{
				// Because f is capped at the best distance so far, it differs from currentDistance
				// only when this slot is strictly nearer. For example, with the best at 7.5, a
				// slot at 9 gives f = 7.5 and a difference of 0, so it is skipped.
				float f = Mathf.Min(Vector3.Distance(entity.cachedTransform.position, waypointPlaces[i].transform.position), currentDistance);
				if(Math.Abs(currentDistance - f) > 0.0001f && waypointPlaces[i].GetEnemy() == null && waypointPlaces[i].IsWalkableCell())
				{
					currentDistance = f;
					best = i;
				}
			}

			if(best == -1)
			{
				return null;
			}

			GameObject[] obj = null;
			// Slot choice above used IsWalkableCell, while this check decides whether the slot
			// itself is returned as a move target.
			if(waypointPlaces[best].IsWalkable())
			{
				obj = new GameObject[2];
				obj[0] = this.gameObject;    //animations etc
				obj[1] = waypointPlaces[best].gameObject; //position target
			}
			else
			{
				obj = new GameObject[1];
				obj[0] = this.gameObject;    //animations etc
			}



			waypointPlaces[best].SetEnemy(entity);
			return obj;
		}


		/// <summary>
		/// Shared picker for both rings; it works like GetWay but filters candidates with
		/// IsWalkable and returns only the slot object.
		/// </summary>
		GameObject GetPlace(GameEntity entity, MovePoint[] places)
		{
			for(int i = 0; i < places.Length; i++)
			{
				if(places[i].GetEnemy() != null && places[i].GetEnemy().gameObject == entity.gameObject)
				{
					places[i].SetEnemy(null);
				}
			}


			int size = (int)(360f / Entity.config.GetFloat("groupWaypointAngle", angle)); // 8;
			int best = -1;
			float currentDistance = 1000000;
			for(int i = 0; i < size; i++)
			{
				float f = Mathf.Min(Vector3.Distance(entity.cachedTransform.position, places[i].transform.position), currentDistance);
				if(Math.Abs(currentDistance - f) > 0.0001f && places[i].GetEnemy() == null && places[i].IsWalkable())
				{
					currentDistance = f;
					best = i;
				}
			}

			if(best == -1) return null;


			places[best].SetEnemy(entity);
			return places[best].gameObject;
		}

		public GameObject GetAngryRunPace(GameEntity entity)
		{
			return GetPlace(entity, hornerAttackPlaces);
		}

		public GameObject GetAttackPlace(GameEntity entity)
		{
			return GetPlace(entity, waypointPlaces);
		}


		public override void OnUpdate()
		{
			base.OnUpdate();	


			if(waypointPlaces != null)
			for(int i = 0;i<waypointPlaces.Length;i++)
			{
				// Slots follow the owner each frame, so a reservation names a position relative to
				// the owner rather than a fixed world point.
				waypointPlaces[i].transform.position = angles[i] * Vector3.forward * Entity.config.GetFloat("groupWaypointDistanceBegin", dist2) + Entity.cachedTransform.position;

				if (waypointPlaces[i].GetEnemy() == null) continue;

				// An inner slot is freed when its holder is no longer attackable by the owner, no
				// longer has a target, or the slot stops being walkable.
				if(!(InteractionHelper.IsAttackable(waypointPlaces[i].GetEnemy(), Entity) && waypointPlaces[i].GetEnemy().IsHaveTarget()) || !waypointPlaces[i].IsWalkable())
				{
					waypointPlaces[i].SetEnemy(null);
				}
			}


			if(hornerAttackPlaces != null)
			for(int i = 0;i<hornerAttackPlaces.Length;i++)
			{
				hornerAttackPlaces[i].transform.position = angles[i] * Vector3.forward * Entity.config.GetFloat("groupWaypointDistanceHorner", dist3) + Entity.cachedTransform.position;

				if(hornerAttackPlaces[i].GetEnemy() == null) continue;

				// Outer slots are freed under the same holder checks, but walkability is not
				// checked here.
				if (!InteractionHelper.IsAttackable(hornerAttackPlaces[i].GetEnemy(), Entity) || !hornerAttackPlaces[i].GetEnemy().IsHaveTarget())
				{
					hornerAttackPlaces[i].SetEnemy(null);
				}
			}
		}

		/// <summary>
		/// In the editor, inner slots draw blue when free and walkable, red when taken and
		/// walkable, and black when not walkable. Outer slots use green instead of blue.
		/// </summary>
		void OnDrawGizmosSelected()
		{
			Color oldColor = Gizmos.color;
			for(int i = 0; i < waypointPlaces.Length; i++)
			{
				if(waypointPlaces[i].GetEnemy() == null && waypointPlaces[i].IsWalkable())
				{
					Gizmos.color = Color.blue;
				}
				else
				if(waypointPlaces[i].GetEnemy() != null && waypointPlaces[i].IsWalkable())
				{
					Gizmos.color = Color.red;
				}
				else
				{
					Gizmos.color = Color.black;
				}

				Gizmos.DrawSphere(waypointPlaces[i].transform.position, 0.2f);
			}


			for(int i = 0; i < hornerAttackPlaces.Length; i++)
			{
				Gizmos.color = hornerAttackPlaces[i].GetEnemy() == null ? Color.green : Color.red;
				Gizmos.color = hornerAttackPlaces[i].IsWalkable() ? Gizmos.color : Color.black;
				Gizmos.DrawSphere(hornerAttackPlaces[i].transform.position, 0.2f);
			}



			// The previous gizmo colour is restored so other gizmo drawing is unaffected.
			Gizmos.color = oldColor;
		}
	}
}
