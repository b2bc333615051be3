/*
 * Quest node that counts entities of one type near the script's entity, or near the player when
 * there is none. It writes the count as text into the global context.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Helpers;
using SydaVio.Extensions;

namespace SydaVio.GoliathScriptMachine.Actions.Bank
{
    class GetEntityCountToBank : QuestPackNode
    {
        public override void Do()
        {
			GameEntity entity = this.GetMeta("Entity") as GameEntity;
			
			Vector3 position = default(Vector3);
			
			if(entity == null)
			{
				position = GameController.instance.playerEntity.transform.position;
			}
			else
			{
				position = entity.transform.position;
			}
			
			// Going by the keys read, guid holds the "entity" meta value, used as the type to
			// search for, and types holds the "radius" value.
			string guid = GetValueMeta("entity") as string;
			string types = GetValueMeta("radius") as string;
			string variable = GetValueMeta("variable") as string;
			
			if(!string.IsNullOrEmpty(variable))
			{
				if(!string.IsNullOrEmpty(guid))
				{
					int count = RaycastHelper.GetEntitiesInRadiusByTypes(position, new string[]{guid}, int.Parse(types)).Length;
                    // The count is stored as a string, so 3 becomes "3".
                    parent_machine.globalContext[variable] = count.ToString();
				}
			}
        }
    }
}
