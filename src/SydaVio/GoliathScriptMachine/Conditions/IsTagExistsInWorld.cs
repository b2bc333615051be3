/*
 * Asks the stream controller's tag database whether the tag named by "name" exists, inverted when
 * "Not" is "true"; "name" goes through QuestPackNode's GetValueMeta, so an "&key" value is looked
 * up through the pack first.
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
	internal class IsTagExistsInWorld : QuestPackNode
	{
		public override bool Check()
		{
			bool isExists = false;
			string tag = GetValueMeta("name") as string;

			isExists = GameController.instance.streamController.tagDatabase.IsTagExists(tag);

			if (GetValue("Not", "") == "true")
			{
				return !isExists;
			}
			else
			{
				return isExists;
			}
		}
	}
}
