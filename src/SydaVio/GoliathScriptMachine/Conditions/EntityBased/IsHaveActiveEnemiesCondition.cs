/*
 * Passes only when the entity in the Entity meta is an EnemyEntity that currently reports a
 * target. Any other entity, or no entity, gives false before Not inverts it.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using GoliathScriptMachine;



namespace SydaVio.GoliathScriptMachine.Conditions.EntityBased
{      
	public class IsHaveActiveEnemiesCondition : ScriptNode
	{

        public override bool Check()
        {
            bool res= false;
            GameEntity entity = GetMeta("Entity") as GameEntity;
            if (entity is EnemyEntity)
            {
                 res= (entity as EnemyEntity).IsHaveTarget();
            }

            if (this.GetValue("Not", "") == "true") { return !res; } else { return res; }
        }
    }
}
