/*
 * Spawns one non-respawnable entity near the screen centre and can give it a behaviour tree from
 * inline text. The first candidate lies 10 units beyond the centre hit point, away from the
 * player. If the world tree reports something there, a free place is sought around the player
 * instead. The entity is created only when the final spot is empty.
 */
using System.Collections;
using UnityEngine;
using GoliathScriptMachine;
using SydaVio;
using SydaVio.Core;
using SydaVio.Services;
using Camera = UnityEngine.Camera;
using SydaVio.Entities.Enemies;
using SydaVio.Helpers;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class SpawnAroundWithAIAction : ScriptNode
	{
		public override void Do()
		{
			string keys = GetValueMeta("entity") as string;
			string behaviour = GetValueMeta("behaviour") as string;
			bool removeIfInvisible = GetValueMeta("removeIfInvisible") as string == "true";
			string variable = GetValueMeta("variable") as string;

			Helpers.RaycastHelper.RaycastScreenMiddles(out Vector3 hitPointNear, out Vector3 hitPointExactly, out Vector3 hitPointExactlyCenter, out Vector3 hitPointFar);


			Vector3 position = GetFreePosition(new Vector3[] { hitPointExactlyCenter });
			var worldTree = GameController.instance.worldTree;
			if (worldTree.Query(position).Count > 0)
			{
				position = GameController.instance.worldTree.GetFreePlace(GameController.instance.playerEntity.transform.position, 1f, 15, 10, 3f);
			}
			if (worldTree.Query(position).Count == 0)
			{
				Hashtable storage = new Hashtable();
				storage.Add("isRespawnable", false);
				BaseEntity entity = EntityFactory.CreateInWorld(keys, position, storage);

				// The behaviour is applied only when the result is an EnemyEntity; other kinds
				// skip it.
				if(!string.IsNullOrEmpty(behaviour) && entity is EnemyEntity)
                {
					(entity as EnemyEntity).SetBehaviourTreeXML(behaviour);
                }

				if (entity != null)
				{
					(entity as GameEntity).config.Set("removeIfInvisible", removeIfInvisible);
					// The variable is set only after a successful spawn, as a one-element
					// GameEntity array, the same form the other spawn actions store.
					if (!string.IsNullOrEmpty(variable))
					{
						this.SetMeta(variable, new GameEntity[] { entity as GameEntity });
					}
				}
			}

		}

		/// <summary>
		/// Works like the other spawn actions' helper, but passes its own arguments to
		/// GetFreePlace.
		/// </summary>
		public Vector3 GetFreePosition(Vector3[] positions)
		{
			Vector3 position = positions[UnityEngine.Random.Range(0, positions.Length)];
			Vector3 direction = ((GameController.instance.playerEntity.transform.position - position).normalized * 10) * -1;
			position = position + direction;
			position = GameController.instance.worldTree.GetFreePlace(position, 2f, 10, 10, 2f);
			return position;
		}
	}
}
