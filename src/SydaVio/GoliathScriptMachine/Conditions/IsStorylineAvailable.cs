/*
 * Checks whether the entity in the "Entity" meta has storyline content, counting the packs running
 * for its GUID plus the possible packs from the quest story manager. Only entities whose config
 * sets "not_interactive_without_storyline" can fail.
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

namespace SydaVio.GoliathScriptMachine.Conditions
{
	internal class IsStorylineAvailable : QuestPackNode
	{
		public override bool Check()
		{
			bool isHave = true;

			var entity = GetMeta("Entity") as GameEntity;
			var runningPacks = GameController.Service<QuestStoryRunner>().GetRunningForEntity(entity.GUID);

			var packs = GameController.Service<QuestStoryManager>().
				GetPossibleQuestPacks(entity);

			if (entity.config.GetBool("not_interactive_without_storyline", false))
			{
				// Both sources are summed, so one running pack and no new ones still passes.
				if (runningPacks.Count + packs.Count == 0)
				{
					isHave = false;
				}
			}


			if (GetValue("Not", "") == "true")
			{
				return !isHave;
			}
			else
			{
				return isHave;
			}
		}
	}
}
