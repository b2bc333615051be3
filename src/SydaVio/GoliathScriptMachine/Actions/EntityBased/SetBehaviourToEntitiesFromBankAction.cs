/*
 * Script node that assigns a behaviour tree to every enemy in the array under the meta variable
 * named by "variable". The tree comes either from a file path ("aiPath") or from inline XML
 * ("aiContent").
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Entities.Enemies;
using SydaVio.Services;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class SetBehaviourToEntitiesFromBankAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
			string aiPath = GetValueMeta("aiPath") as string;
			string aiContent = GetValueMeta("aiContent") as string;
			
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
				EnemyEntity enemy = entities[i] as EnemyEntity;
				
				if(enemy != null)
				{
					// aiPath takes precedence, and aiContent is used only when no path is given.
					// With neither value the enemy is left unchanged, and non-enemy entries are
					// skipped.
					if(!string.IsNullOrEmpty(aiPath))
					{
						enemy.SetBehaviourTree(aiPath);
					}
					else if(!string.IsNullOrEmpty(aiContent))
					{
						enemy.SetBehaviourTreeXML(aiContent);
					}
				}
			}
        }
    }
}
