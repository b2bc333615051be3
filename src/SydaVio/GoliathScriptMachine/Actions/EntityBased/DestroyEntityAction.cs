/*
 * Script node that removes the script's own entity from the world through EntityFactory. With no
 * entity in meta, it does nothing.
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
    class DestroyEntityAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            GameEntity entity = this.GetMeta("Entity") as GameEntity;
			
			if(entity != null)
			{
				EntityFactory.Destroy(entity, false);
			}
        }
    }
}
