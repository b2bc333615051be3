/*
 * On its first visit, takes the entity's priority alarm enemy. If that enemy is attackable by this
 * entity and not invisible, the node stores it under "target" in the parent's storage and
 * succeeds; otherwise it fails.
 */
using SydaVio.BTrees;
using UnityEngine;
using SydaVio.Main.Interfaces;
using SydaVio.Core;
using SydaVio.Main.Helpers;
using SydaVio.Components;
using SydaVio.Helpers;


namespace SydaVio.Main.AI.Targeting
{
	public class AI_GetAlertTarget : BTNode
	{
		public AI_GetAlertTarget(GameEntity entity)
			: base (entity)
		{
		}

		public override void Visit()
		{
			switch(status)
			{
			case BTStatus.NODE_READY:

				// This local shadows the field, so the owner is reached through this.entity below.
				GameEntity entity = this.entity.GetPriorityAlarmEnemy();
		
				if (!entity.IsAttackable(this.entity) || entity.IsInvisible())
				{
					status = BTStatus.NODE_FAILURE;
				}
				else
				{
					status = BTStatus.NODE_SUCCESS;
					parent.storage["target"] = entity;
				}

				
				break;
			}

		}

	}
}
