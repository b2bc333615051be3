/*
 * Behaviour-tree node that walks the entity toward the target stored under "target" in its
 * parent's storage, stopping a given distance away. The first visit resets speed and move type and
 * sets a destination. Later visits apply the walk/run switch and re-aim the destination, and the
 * node succeeds once the mover has no target left and reports a good request. Non-character
 * entities are marked always visible while following and unmarked on success, failure or Stop. If
 * the entity falls farther behind than teleport_distance, it is teleported near the target.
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
using SydaVio.Entities.Player;


namespace SydaVio.Main.AI.Moving
{
	public class AI_Following : AI_BaseMoveNode
	{
		protected float      distance;

		protected IMover     mover;

		public AI_Following(GameEntity entity, float distance, bool isRunEnabled = true)
			: base (entity, isRunEnabled)
		{
			this.distance = distance;

			mover              =  entity.GetComponent<IMover>();
		}


		public override void Visit()
		{
			
			if (!parent.storage.ContainsKey("target"))
			{
				
				status = BTStatus.NODE_FAILURE;

				if(!(entity is CharacterEntity))
				{
					entity.SetAlwaysVisible(false);
				}
				return;
			}
			
			GameEntity target = parent.storage["target"] as GameEntity;
			
			if (target == null)
			{
				
				status = BTStatus.NODE_FAILURE;

				if(!(entity is CharacterEntity))
				{
					entity.SetAlwaysVisible(false);
				}
				return;
			}


			
			
			
			switch (status)
			{
				case BTStatus.NODE_READY:
				{

					status = BTStatus.NODE_RUNNING;
					mover.ResetMoveType();
					mover.ResetSpeed();
					mover.AddTarget(GetAvaliblePosition(target, distance), 0.4f);
					
					if(!(entity is CharacterEntity))
					{
						entity.SetAlwaysVisible(true);
					}
					
					break;
				}
				case BTStatus.NODE_RUNNING:


					Running(target);

					// Until arrival, the destination is refreshed on every visit so a moving
					// target is tracked.
					if (!mover.IsHaveTarget() && mover.IsGoodRequest())
					{
						mover.SetRotateTarget(target.transform, 0);
						mover.Stop();


						status = BTStatus.NODE_SUCCESS;


						if(!(entity is CharacterEntity))
						{
							entity.SetAlwaysVisible(false);
						}

					}
					else
					{
						mover.AddTarget(GetAvaliblePosition(target, distance), 0.4f);
					}


					

					// This check runs on every running visit, including the visit that just
					// succeeded.
					if(entity.GetSimpleDistance(target.gameObject) > GetConfigFloat("teleport_distance", 50))
					{
						GameController.instance.streamController.TeleportObjectByGUID(entity.GUID, GetAvaliblePosition(target, GetConfigFloat("teleport_distance_value", 30)));
					}
					break;

			}
		}

		public override void Stop()
		{
			if(!(entity is CharacterEntity))
			{
				entity.SetAlwaysVisible(false);
			}
		}

		/// <summary>
		/// Tries twelve points around the target at 30-degree steps, all at the given distance. The
		/// first point lies on the side facing the entity. Each point's grid cell is sampled at
		/// height 50, and the first walkable one is returned. If none is walkable, the first point
		/// is used. If the entity stands exactly above or below the target, p normalizes to zero
		/// and all points collapse onto the target's position.
		/// </summary>
		protected Vector3 GetAvaliblePosition( GameEntity target, float value)
		{
			Vector3 p = target.gameObject.transform.position - entity.cachedTransform.position;
			p.y = 0;
			p.Normalize();

			Vector3 a = p;
			Vector3[] poss = new Vector3[12];

			for(int i = 0; i < poss.Length; i++)
			{
				poss[i] = target.cachedTransform.position + Quaternion.Euler(0, i * 30, 0) * (-a) * value;
				IGrid grid = GridManager.instance.GetGrid (new Vector3 (poss[i].x, 50, poss[i].z));
				Cell c = grid != null ? grid.GetCell(new Vector3 (poss[i].x, 50, poss[i].z)) : null;
				
				if (c != null && c.isWalkable(AttributeMask.All) && PathingAStar.CheckWalkable(c, entity.GetComponent<Apex.Units.UnitComponent>()))
				{
					return poss[i];
				}
			}
			return poss[0];
		}
	}
}
