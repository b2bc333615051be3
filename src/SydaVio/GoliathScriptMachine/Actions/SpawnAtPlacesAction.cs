using System.Collections;
using System.Linq;
using UnityEngine;
using SydaVio;
using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Services;
using WorldPlaceManager = SydaVio.Services.WorldPlaceManager;
using SydaVio.Entities.Enemies;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class SpawnAtPlacesAction : BaseSpawnAction
	{
		public override void Do()
		{
			GameEntity entity = GetMeta("Entity") as GameEntity;
			if(entity == null)
			{
				entity = GameController.instance.playerEntity.GetCurrentCharacter();
			}
			string[] keys = GetArrayValueMeta("entity").Select(x => x as string).ToArray();
			string[] values = GetArrayValueMeta("place").Select(x => x as string).ToArray();
			bool angry = GetValueMeta("angryOnPlayer") as string == "true";
			for(int i = 0; i < values.Length; i++)
			{
				// Spawns repeatedly for each named place. The loop relies on GetWorldPlaceForUse
				// eventually making isPlaceExists false, and it stops early when GetEntityType
				// returns null.
				while(Core.GameController.Service<WorldPlaceManager>().isPlaceExists(values[i]))
				{
					Vector2 place = Core.GameController.Service<WorldPlaceManager>().GetWorldPlaceForUse(values[i]);
					Hashtable storage = GetStorageHashtable();

					var key = GetEntityType();
					if(key != null)
					{
						var mob = SpawnEntity(key, new Vector3(place.x, 0, place.y), storage);
						// angryOnPlayer applies only to enemies and targets the current player
						// character.
						if(mob is EnemyEntity)
						{
							if(angry)
							{
								(mob as EnemyEntity).AddTarget(GameController.instance.playerEntity.GetCurrentCharacter());
							}
						}
					}
					else
                    {
						break;
                    }
				}
			}
		}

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
