/*
 * Passes the "behaviour" metadata text itself to SetBehaviourTreeXML on the node's EnemyEntity,
 * instead of treating it as a path. It logs an error for any other entity.
 */
using GoliathScriptMachine;
using SydaVio.Entities.Enemies;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class SetBehaviourTextFieldAction : ScriptNode
	{
		public override void Do()
		{
			string behaviour = GetValueMeta("behaviour") as string;
			EnemyEntity enemyEntity = GetMeta("Entity") as EnemyEntity;
			if(enemyEntity != null)
			{
				enemyEntity.SetBehaviourTreeXML(behaviour);
			}
			else
			{
				UnityEngine.Debug.LogError("Entity is not enemy entity!");
			}
		}
	}
}
