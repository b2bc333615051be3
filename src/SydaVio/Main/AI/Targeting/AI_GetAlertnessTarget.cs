/*
 * Picks a target from entities the vision component sees with the "alertness" tag within
 * targetZoneRadius. This only happens while ScanPriorityEntity finds nothing. Visible, attackable
 * candidates are kept in the order vision returns them, and the first one goes into
 * parent.storage["target"]. With no candidate, or when a priority entity exists, the node fails
 * and puts its parent to sleep for two seconds.
 */
using System.Collections.Generic;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using UnityEngine;
using SydaVio.Main.Helpers;
using SydaVio.Helpers;


namespace SydaVio.Main.AI.Targeting
{
	public class AI_GetAlertnessTarget : BTNode
	{
		Vision                vision;
		RelationshipComponent relationship;
		List<GameEntity> visibleEntitySortedList;

		public AI_GetAlertnessTarget(GameEntity entity)
			: base (entity)
		{
			visibleEntitySortedList = new List<GameEntity>();
			vision = entity.GetComponent<Vision>();
			relationship = entity.GetComponent<RelationshipComponent>();
		}

		public override void Visit()
		{
			// Checked before the status switch, so a priority entity aborts the node in any state.
			if(entity.ScanPriorityEntity() != null)
			{
				status = BTStatus.NODE_FAILURE;
				parent.Sleep(2.0f);
				return;
			}
			switch(status)
			{
				case BTStatus.NODE_READY:
					visibleEntitySortedList.Clear();
					List<GameEntity> list = new List<GameEntity>(vision.GetVisibleEntitiesByRSTag("alertness", GetConfigFloat("targetZoneRadius")));

	
								
					for(int i = 0; i < list.Count; i++)
					{
						if (list[i].IsInvisible() || !list[i].IsAttackable(entity))
						{
							continue;
						}
						visibleEntitySortedList.Add(list[i]);
					}

					if(visibleEntitySortedList.Count > 0)
					{

						status = BTStatus.NODE_SUCCESS;
						// Nothing sorts the list here; the chosen entry is simply the first
						// candidate that survived the filter.
						parent.storage["target"] = visibleEntitySortedList[0];
					}
					else
					{
						status = BTStatus.NODE_FAILURE;
						parent.Sleep(2.0f);
					}
					
				break;
			}
			
		}

	}
}
