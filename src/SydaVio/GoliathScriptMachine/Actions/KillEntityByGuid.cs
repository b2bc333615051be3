/*
 * Script node that kills the enemy named by "guid" by dealing it 10000 health damage, passing null
 * as the second argument.
 */
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class KillEntityByGuid : QuestPackNode
    {
        public override void Do()
        {
            var guid = this.GetValueMeta("guid") as string;
            
            var entityObj = GameController.instance.streamController.GetObjectByGUID(guid);
            if(entityObj!=null)
            {
                var entity = entityObj.GetGameEntity();
                if(entity!=null)
                {
                    var enemy = entity as EnemyEntity;
                    if(enemy!=null)
                    {
                        // The damage is a fixed amount, not the enemy's current health; non-enemy
                        // or unfound objects are left alone.
                        enemy.healthComponent.Decrease(10000, null);
                    }
                }
            }
        }
    }
}
