/*
 * Script node that switches the environment state component on the script's entity to the "state"
 * value.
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
    public class ChangeEnviromentStateFromEntity : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            GameEntity entity = this.GetMeta("Entity") as GameEntity;
			
			if(entity != null)
			{
				SydaVio.Components.Nature.EnviromentStateComponent stateComponent = entity.GetComponent<SydaVio.Components.Nature.EnviromentStateComponent>();
				
				// Entities without an EnviromentStateComponent are ignored. A missing state value
				// is passed on as an empty string rather than null.
				if(stateComponent != null)
				{
					string state = this.GetValue("state", "");
					stateComponent.ChangeState(state);
				}
			}
        }
    }
}
