/*
 * Script node that raises the quest event named by "event" on the quest system, passing the script
 * entity's GUID as the only argument. Without an entity, nothing is sent.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Extensions;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class QuestEventWithGuidAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            GameEntity entity = this.GetMeta("Entity") as GameEntity;
			
			if(entity != null)
			{
				GameController.Service<QuestSystem.QuestSystem>().ProcessEvent(GetValueMeta("event") as string, new string[]{entity.GUID});
			}
        }
    }
}
