/*
 * Moves the Gnark boss toward the stored target until it is within the current weapon's attack
 * distance, then faces the target and stops. Each visit first fails the node if the priority enemy
 * is too far away or no target is stored, and only then advances the ready or running state.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Main.AI.Moving;
using SydaVio.AI.Targeting;

namespace SydaVio.Main.AI.Custom.GnarkBoss.General
{
	public class AI_GnarkBossMoveToTarget : AI_BaseMoveNode 
	{
		public AI_GnarkBossMoveToTarget(GameEntity entity, bool isRunEnabled = true) : base(entity, isRunEnabled)
		{

		}

		public override void Visit()
		{
			// This runs on every visit, so a move already in progress also fails once the priority
			// enemy leaves range.
			if (IsNeedBreakNode(entity))
			{
				status = BTStatus.NODE_FAILURE;
				return;
			}

			if (!parent.storage.ContainsKey("target"))
			{
				status = BTStatus.NODE_FAILURE;
				return;
			}

			GameEntity target = parent.storage["target"] as GameEntity;
			if (target == null)
			{
				status = BTStatus.NODE_FAILURE;
				return;
			}

			switch (status)
			{
				case BTStatus.NODE_READY:
					status = BTStatus.NODE_RUNNING;
					entity.ResetMoveType();
					entity.ResetSpeed();
					// The stop distance is the current weapon's attack distance at index 0, read
					// once when the move starts.
					float distance = weaponManager.GetCurrent().GetAttackDistance(0);
					entity.SetMoveTarget(target.gameObject, distance);
					timer = 0;
					break;

				case BTStatus.NODE_RUNNING:

					timer += Time.deltaTime;
					Running(target);
					Limiter();

					// When the mover no longer has a target the boss has arrived, so it turns to
					// face the target and halts before reporting success.
					if (!entity.IsHaveMoveTarget())
					{
						entity.SetRotateTarget(target.transform, 0);
						entity.StopMover();
						status = BTStatus.NODE_SUCCESS;
					}

					break;
			}
		}

		private bool IsNeedBreakNode(GameEntity localEntity)
		{
			EnemyEntity enemyEntity = localEntity as EnemyEntity;
			if (enemyEntity == null || enemyEntity.GetPriorityEnemy() == null) return false;
			float distance = localEntity.GetSimpleDistance(enemyEntity.GetPriorityEnemy().gameObject);
			// With the default of 10, a priority enemy 12 units away breaks the node; an entity
			// that is not an EnemyEntity, or has no priority enemy, never breaks it.
			return distance > localEntity.config.GetFloat("gnarkBossRangeDistance", 10f);
		}
	}
}
