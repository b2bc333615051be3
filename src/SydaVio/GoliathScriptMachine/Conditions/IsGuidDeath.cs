/*
 * Decides through the stream controller whether the object with the "guid" value is dead. A loaded
 * object is judged by its live entity, an unloaded one by its saved storage, and a guid the
 * controller doesn't know counts as dead. "Not" set to "true" inverts the result.
 */
using UnityEngine;
using GoliathScriptMachine;

using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Components.Character;
using SydaVio.Services;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services.Quest;
using SydaVio.QuestSystem;
using SydaVio.Extensions;
using SydaVio.Main.QuestSystem;
using SydaVio.Entities.Camera;
using SydaVio.Main.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Entities.Enemies;

namespace SydaVio.GoliathScriptMachine.Conditions
{
	internal class IsGuidDeath : QuestPackNode
	{
		public override bool Check()
		{
			bool isDeath = false;
			string guid = GetValueMeta("guid") as string;

			if (GameController.instance.streamController.IsGuidExists(guid))
			{
				if (GameController.instance.streamController.IsGuidLoaded(guid))
				{
					var go = GameController.instance.streamController.GetObjectByGUID(guid);
					var ge = go.GetGameEntity();

					// A loaded object that is not an EnemyEntity is never reported dead.
					if (ge is EnemyEntity)
					{
						if ((ge as EnemyEntity).isDeath)
						{
							isDeath = true;
						}
					}
				}
				else
				{
					SpaceStorage storage = GameController.instance.streamController.GetStorageByGUID(guid);
					// Unloaded objects read the stored "isDeath" flag, with true passed as the
					// fallback value.
					isDeath = storage.GetBool("isDeath", true);
				}
			}
			else
			{
				// An unknown guid counts as dead, so "Not" treats it as not alive.
				isDeath = true;
			}

			if (GetValue("Not", "") == "true")
			{
				return !isDeath;
			}
			else
			{
				return isDeath;
			}
		}
	}
}
