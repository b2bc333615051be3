/*
 * Pulls loot toward the player outside the action machine. The caller calls SetTarget to begin and
 * then Update every frame. Update does nothing until SetTarget has run, and it turns itself off
 * once the list is empty and interact is released. It follows the same per-frame pull, gather-all
 * and take steps as the action-machine version, with parallel dropList and speed lists.
 */
using UnityEngine;
using System.Collections.Generic;
using SydaVio.Entities.Drop;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Libs.Input;

namespace SydaVio.Main.Components.ControlSystem.ActionMachine.Actions
{
	public class PlayerActionTakeAroundAction
	{
		private GameEntity source;
		private float radius;
		private float timer;
		private bool allMode;
		
		private List<GameEntity> dropList;
		private List<GameEntity> removeList;
		private List<float> speed;
		
		private bool isStart;

		public PlayerActionTakeAroundAction(GameEntity entity): base()
		{
			source = entity;
			radius = source.config.GetFloat("take_around_distance", 10f);
		}
		
		public void SetTarget(GameEntity targetEntity)
		{
			// An in-range target replaces any current list with just itself. An out-of-range
			// target keeps the existing list, or creates empty ones on first use, so dropList is
			// never null after this call.
			if (Vector3.Distance(targetEntity.cachedTransform.position, source.cachedTransform.position) < radius)
			{
				dropList = new List<GameEntity>
				{
					targetEntity
				};
				speed = new List<float>()
				{
					0f
				};
			}
			else if (dropList == null)
			{
				dropList = new List<GameEntity>();
				speed = new List<float>();
			}
			// Every call resets the timer and gather-all mode, so holding interact after a new
			// target can trigger AddAllDropAround again.
			removeList = new List<GameEntity>();
			timer = 0f;
			allMode = false;

			isStart = true;
			
			source.cachedTransform.AudioPostEvent("Play_TakeLoot");
		}
		
		public void AddAllDropAround()
		{
			var entities = RaycastHelper.GetEntitiesInRadius(source.cachedTransform.position, radius);
			for(int i=0;i<entities.Length;i++)
			{
				if (InteractionHelper.IsTakeable(entities[i]))
				{
					if (dropList.IndexOf(entities[i]) < 0)
					{
						dropList.Add(entities[i]);
						speed.Add(0);
					}
				}
			}
		}

		public void Update()
		{
			if (!isStart)
			{
				return;
			}
			
			if (InputService.adaptiveControll.IsInteracting())
			{
				timer += Time.deltaTime;
			}
			else
			{
				timer = 0f;
			}
			
			// Clearing isStart here does not skip the rest of this frame. The steps below still
			// run once with the current, possibly empty, list.
			if ((dropList == null || dropList.Count == 0) && !InputService.adaptiveControll.IsInteracting())
			{
				isStart = false;
			}
			
			if (timer > ConfigDatabase.instance.GetTable("heroes").GetFloat("Common", "timeout", 0.1f) && !allMode)
			{
				allMode = true;
				AddAllDropAround();
			}

			for (int i=0;i<dropList.Count;i++)
			{
				speed[i] = Mathf.Lerp(speed[i], ConfigDatabase.instance.GetTable("heroes").GetFloat("Common", "maxLerpSpeed", 15f), Time.deltaTime*3f);
				dropList[i].cachedTransform.position = Vector3.Lerp(dropList[i].cachedTransform.position, source.cachedTransform.position, Time.deltaTime * speed[i]);
			}

			// Reused every frame and cleared first, so it holds only this frame's arrivals.
			removeList.Clear();
			for(int i=0;i<dropList.Count;i++)
			{
				var d = Vector3.Distance(source.cachedTransform.position, dropList[i].cachedTransform.position);
				if (d < 0.7f)
				{
					removeList.Add(dropList[i]);
				}
			}

			for (int i=0;i<removeList.Count;i++)
			{
				if (removeList[i] is Droppable)
				{
					(removeList[i] as Droppable).OnTake(source);
				}
				else
				{
					removeList[i].SendMessage("OnTake", source, SendMessageOptions.DontRequireReceiver);
				}

				// The index is read before Remove so the matching speed entry is removed at the
				// same position.
				int ind = dropList.IndexOf(removeList[i]);
				dropList.Remove(removeList[i]);
				speed.RemoveAt(ind);
			}
		}
	}
}
