/*
 * Script node for entity-based scripts that makes the script's own entity, taken as an enemy, add
 * the character the player currently controls to its targets. With no entity it does nothing.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Services;
using SydaVio.QuestSystem;
using SydaVio.Helpers;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class AngryOnPlayerAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            GameEntity entity = this.GetMeta("Entity") as GameEntity;
			
			if(entity != null)
			{
				(entity as EnemyEntity).AddTarget(GameController.instance.playerEntity.GetCurrentCharacter());
			}
        }
    }
}
