/*
 * Quest node that makes one world object, addressed by the "guid1" meta value, target another
 * object addressed by "guid2".
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;

namespace SydaVio.GoliathScriptMachine.Actions.AI
{
    class AngryGuidOnGuid : QuestPackNode
    {
        public override void Do()
        {
			string guid1 = GetValueMeta("guid1") as string;
			string guid2 = GetValueMeta("guid2") as string;
			
			// Both objects must be loaded, otherwise nothing happens.
			if(GameController.instance.streamController.IsGuidLoaded(guid1) && GameController.instance.streamController.IsGuidLoaded(guid2))
			{
				GameEntity entity1 = GameController.instance.streamController.GetObjectByGUID(guid1).GetGameEntity();
				GameEntity entity2 = GameController.instance.streamController.GetObjectByGUID(guid2).GetGameEntity();
				
				// Only the first object must be an enemy. The link is one-way: entity2 does not
				// gain entity1 as a target.
				if((entity1 is EnemyEntity) && (entity2 != null))
				{
					EnemyEntity enemy = entity1 as EnemyEntity;
					enemy.AddTarget(entity2);
				}
			}
        }
    }
}
