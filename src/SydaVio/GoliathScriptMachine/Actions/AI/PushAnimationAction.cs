/*
 * Quest node that makes an enemy, found by its "guid" meta value, play the named "animation". The
 * animation name is also recorded under the key "animationAction".
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;

namespace SydaVio.GoliathScriptMachine.Actions.AI
{
    class PushAnimationAction : QuestPackNode
    {
        public override void Do()
        {
			string guid = GetValueMeta("guid") as string;
			string animation = GetValueMeta("animation") as string;
			
			if(GameController.instance.streamController.IsGuidLoaded(guid))
			{
                GameEntity ent = GameController.instance.streamController.GetObjectByGUID(guid).GetGameEntity();
                
                if (ent is EnemyEntity)
                {
                    EnemyEntity enemy = ent as EnemyEntity;
                    // The animation is queued on the action machine as a MobAnimationAction and
                    // also written to the enemy's config, so the chosen animation is stored
                    // alongside the running action.
                    enemy.GetActionMachine().PushAction(new MobAnimationAction(enemy.gameObject, animation));

                    enemy.config.Set<string>("animationAction", animation);
                }
				
			}
			else
			{
				// For an object that exists but is not loaded, only its storage is updated under
				// the same key, and no action is pushed.
				if (GameController.instance.streamController.IsGuidExists(guid))
                {
					GameController.instance.streamController.GetStorageByGUID(guid).SetString("animationAction", animation);
				}
			}
        }
    }
}
