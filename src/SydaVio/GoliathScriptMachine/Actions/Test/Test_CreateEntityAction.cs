/*
 * Creates an entity of the "type" value with the "guid" value at a free place near the player.
 * When a "gds" name is given, it switches the entity's GDSControlScript to that script.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Test
{	
	using global::GoliathScriptMachine;
	using SydaVio.Components.GDS;
	using SydaVio.Core;
	using UnityEngine;

	class Test_CreateEntityAction : ScriptNode
	{
		public override void Do()
		{
			string guid = this.GetValueMeta("guid") as string;
			string entityTypeStr = this.GetValueMeta("type") as string;
			string gdsName = this.GetValueMeta("gds") as string;

			BaseEntity entity = EntityFactory.CreateInWorld(entityTypeStr, GameController.instance.worldTree.GetFreePlace(GameController.instance.playerEntity.transform.position, 1f, 10f, 10, 2f), null, false, guid);

			if (!string.IsNullOrEmpty(gdsName))
			{
				entity.GetComponent<GDSControlScript>().SwitchScript(gdsName);
			}
		}
	}
}
