/*
 * Reverse of AddEnemiesFromBankAction: every enemy in the array stored under the meta variable
 * named by "variable" gains the script's own entity as a target.
 */
using UnityEngine;

using SydaVio.Entities.Enemies;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class AddMeToEnemiesFromBankAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            GameEntity entity = this.GetMeta("Entity") as GameEntity;
			
			if(entity == null)
			{
				Debug.LogError("This action used only for entity-based scripts!");
                return;
			}
			
			string key = this.GetValueMeta("variable") as string;
			
			if(string.IsNullOrEmpty(key))
			{
				return;
			}

			GameEntity[] entities = this.GetMeta(key) as GameEntity[];
			
			if(entities == null)
			{
				return;
			}

			for(int i=0; i<entities.Length; ++i)
			{
				// Non-enemy entries in the array are skipped, so mixed arrays are allowed.
				EnemyEntity enemy = entities[i] as EnemyEntity;
				
				if(enemy != null)
				{
					enemy.AddTarget(entity);
				}
			}
        }
    }
}
