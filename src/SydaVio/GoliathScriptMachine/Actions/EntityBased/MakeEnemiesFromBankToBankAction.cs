/*
 * Script node that makes two entity arrays hostile to each other. The arrays are read from the
 * meta variables named by "sourceVariable" and "targetVariable".
 */
using UnityEngine;

using SydaVio.Entities.Enemies;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class MakeEnemiesFromBankToBankAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
			string sourceKey = this.GetValueMeta("sourceVariable") as string;
			string targetKey = this.GetValueMeta("targetVariable") as string;
			
			if(string.IsNullOrEmpty(sourceKey) || string.IsNullOrEmpty(targetKey))
			{
				return;
			}

			GameEntity[] sourceEntities = this.GetMeta(sourceKey) as GameEntity[];
			GameEntity[] targetEntities = this.GetMeta(targetKey) as GameEntity[];
			
			if(sourceEntities == null || targetEntities == null)
			{
				return;
			}

			// Two passes make the hostility mutual. With source [A enemy, B non-enemy] and target
			// [C enemy], A targets C, and C targets A and B. B gains nothing because it is not an
			// enemy.
			for(int i=0; i<sourceEntities.Length; ++i)
			{
				EnemyEntity enemy = sourceEntities[i] as EnemyEntity;
				
				if(enemy != null)
				{
					for(int j=0; j<targetEntities.Length; ++j)
					{
						enemy.AddTarget(targetEntities[j]);
					}
				}
			}

			for(int i=0; i<targetEntities.Length; ++i)
			{
				EnemyEntity enemy = targetEntities[i] as EnemyEntity;
				
				if(enemy != null)
				{
					for(int j=0; j<sourceEntities.Length; ++j)
					{
						enemy.AddTarget(sourceEntities[j]);
					}
				}
			}
        }
    }
}
