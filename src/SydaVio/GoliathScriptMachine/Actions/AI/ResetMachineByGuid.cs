/*
 * Quest node that clears a loaded enemy's pending actions and returns its Animator to the "Idle"
 * state.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;

namespace SydaVio.GoliathScriptMachine.Actions.AI
{
    class ResetMachineByGuid : QuestPackNode
    {
        public override void Do()
        {
			string guid = GetValueMeta("guid") as string;
			
			if(GameController.instance.streamController.IsGuidLoaded(guid))
			{
				GameEntity entity = GameController.instance.streamController.GetObjectByGUID(guid).GetGameEntity();
				
				if(entity is EnemyEntity)
				{
					EnemyEntity enemy = entity as EnemyEntity;
					enemy.FlushActions();

                    Animator animator = enemy.GetComponent<Animator>();
                    if (animator != null)
                    {
                        // A zero-length fixed-time cross-fade switches to "Idle" with no blend.
                        // Enemies without an Animator only get their actions flushed.
                        animator.CrossFadeInFixedTime("Idle", 0);
                    }
				}
			}
        }
    }
}
