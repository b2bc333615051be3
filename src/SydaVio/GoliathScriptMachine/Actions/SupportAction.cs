/*
 * Finds entities within the "radius" value of the player's position whose types match the "tag"
 * values. Each one that is an EnemyEntity gets the player's current character added as a target.
 * The radius must parse as an integer.
 */
namespace SydaVio.GoliathScriptMachine.Actions
{
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.Entities.Enemies;
	using SydaVio.Helpers;
	using UnityEngine;

	public class SupportAction : ScriptNode
	{
		public override void Do()
		{
			var tags = this.GetArrayValueMeta("tag");
			var strTags = new string[tags.Length];

			for (int i = 0; i < tags.Length; i++)
			{
				strTags[i] = tags[i] as string;
			}

			var entities = RaycastHelper.GetEntitiesInRadiusByTypes(GameController.instance.playerEntity.transform.position, strTags, int.Parse(this.GetValueMeta("radius") as string));

			for (int i = 0; i < entities.Length; i++)
			{
				if (entities[i] is EnemyEntity)
				{
					(entities[i] as EnemyEntity).AddTarget(GameController.instance.playerEntity.GetCurrentCharacter());	
				}
			}
		}
	}
}
