/*
 * Script node that adds the "type" value under the "tag" value to the relationship data of the
 * script's entity, which must be an enemy.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Entities.Enemies;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class AddTypeToRelationshipAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {

			string tag = GetValueMeta("tag") as string;
            string type = GetValueMeta("type") as string;
			
			// A non-enemy entity yields null from the cast and takes the error branch, just like a
			// missing entity.
			EnemyEntity entity = this.GetMeta("Entity") as EnemyEntity;
			
			if(entity != null)
			{
				entity.relationship.AddTagType(type, tag);
			}
			else
			{
				Debug.LogError("Entity is not enemy entity!");
			}
        }
    }
}
