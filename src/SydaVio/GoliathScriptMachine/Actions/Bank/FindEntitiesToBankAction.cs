/*
 * Script node that stores an array of entities in the meta variable named by "variable". The array
 * holds either the single object for "guid", or all entities of the "entity" type within "radius".
 * The search centres on the script's entity, or on the player when the script has none.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Helpers;
using SydaVio.Extensions;

namespace SydaVio.GoliathScriptMachine.Actions.Bank
{
    class FindEntitiesToBankAction : global::GoliathScriptMachine.ScriptNode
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
			
			string guid = GetValueMeta("guid") as string;
			string types = GetValueMeta("entity") as string;
			string radius = GetValueMeta("radius") as string;
			string variable = GetValueMeta("variable") as string;
			
			if(!string.IsNullOrEmpty(variable))
			{
				// A guid takes precedence over a type. An unknown guid leaves the variable unset.
				if(!string.IsNullOrEmpty(guid))
				{
					GameObject go = GameController.instance.streamController.GetObjectByGUID(guid);
					
					if(go != null)
					{
						this.SetMeta(variable, new GameEntity[]{go.GetGameEntity()});
					}
				}
				else if(!string.IsNullOrEmpty(types))
				{
					// The radius must be integer text such as "15"; a value like "15.5" makes
					// int.Parse throw.
					this.SetMeta(variable, RaycastHelper.GetEntitiesInRadiusByTypes(position, new string[]{types}, int.Parse(radius)));
				}
			}
        }
    }
}
