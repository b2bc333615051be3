/*
 * Spawns up to "count" entities near the middle of the screen, trying random free spots until
 * enough of them land on empty cells or ten tries per requested entity are used up. Each spawn is
 * non-respawnable and carries the given level. Its type can be drawn from a target list, and it
 * can be made hostile toward the owner or the player, or the owner can be made hostile toward it.
 * The spawned entities are stored as a GameEntity array under "variable" for later nodes such as
 * the health action.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using SydaVio;
using SydaVio.Core;
using SydaVio.Services;
using Camera = UnityEngine.Camera;
using SydaVio.Entities.Enemies;
using SydaVio.Helpers;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class SpawnAroundAction : QuestPackNode
	{
		public override void Do()
		{
			string keys = GetValueMeta("entity") as string;
			// Count must be numeric text or int.Parse throws. The level falls back to 0 when it is
			// absent or cannot be parsed.
			int values = int.Parse(GetValueMeta("count") as string);
			string levelString = GetValueMeta("level") as string;
			int level = 0;
			if(!string.IsNullOrEmpty(levelString))
            {
				int.TryParse(levelString, out level);
            }
			bool angry = GetValueMeta("angry") as string == "true";
			bool angryOnPlayer = GetValueMeta("angryOnPlayer") as string == "true";
			bool meAngry = GetValueMeta("meangry") as string == "true";
			bool removeIfInvisible = GetValueMeta("removeIfInvisible") as string == "true";
			string variable = GetValueMeta("variable") as string;
			GameEntity owner = GetMeta("Entity") as GameEntity;
			// Without an "Entity" in metadata, the player's current character becomes the owner.
			if (owner == null)
			{
				owner = GameController.instance.playerEntity.GetCurrentCharacter();
			}

			Helpers.RaycastHelper.RaycastScreenMiddles(out Vector3 hitPointNear, out Vector3 hitPointExactly, out Vector3 hitPointExactlyCenter, out Vector3 hitPointFar);

			var spawnedEntities = new System.Collections.Generic.List<GameEntity>();

			Vector3[] middleOnScreens = new Vector3[3] { hitPointNear , hitPointExactly , hitPointExactlyCenter };
			// i counts spawns and j counts attempts, capped at ten times the count. For example,
			// count 3 allows at most 30 tries, and occupied positions do not advance i.
			for(int i = 0, j = 0; i < values && j < values * 10; j++)
			{
				Vector3 position = GetFreePosition(middleOnScreens);
				var worldTree = GameController.instance.worldTree;
				if (worldTree.Query(position).Count == 0)
				{
					Hashtable storage = new Hashtable();
					storage.Add("isRespawnable", false);
					storage.Add("level", level);
					string name = keys;
					// A key starting with "$" names a target list: "$wolves" draws a random entry
					// from the list "wolves".
					if (name.StartsWith("$"))
					{
						name = GameController.Service<TargetListService>().GetRandomItem(keys.Substring(1));
					}
					BaseEntity entity = EntityFactory.CreateInWorld(name, position, storage);



					if (angry && entity is EnemyEntity)
					{
						(entity as EnemyEntity).AddTarget(owner);
						entity.SetInvisibleTimeout(entity.invisibleTimeoutMax);
					}

					if (angryOnPlayer && entity is EnemyEntity)
					{
						(entity as EnemyEntity).AddTarget(GameController.instance.playerEntity.GetCurrentCharacter());
						entity.SetInvisibleTimeout(entity.invisibleTimeoutMax);
					}

					if (meAngry && owner is EnemyEntity)
					{
						(owner as EnemyEntity).AddTarget(entity as GameEntity);
					}

					if(entity != null)
					{
						(entity as GameEntity).config.Set("removeIfInvisible", removeIfInvisible);
						spawnedEntities.Add(entity as GameEntity);
					}

					// i advances even when the factory returns null, so a failed creation still
					// uses up one requested slot.
					i++;
				}

			}

			if (!string.IsNullOrEmpty(variable))
			{
				this.SetMeta(variable, spawnedEntities.ToArray());
			}

		}

		/// <summary>
		/// Picks one given point at random, moves it 10 units straight away from the player, and
		/// lets the world tree turn it into a free place. For example, a point 4 units east of the
		/// player becomes 14 units east before that adjustment.
		/// </summary>
		public Vector3 GetFreePosition(Vector3[] positions)
		{
			Vector3 position = positions[UnityEngine.Random.Range(0, positions.Length)];
			Vector3 direction = ((GameController.instance.playerEntity.transform.position - position).normalized * 10) * -1;
			position = position + direction;
			position = GameController.instance.worldTree.GetFreePlace(position, 1f);
			return position;
		}
	}
}
