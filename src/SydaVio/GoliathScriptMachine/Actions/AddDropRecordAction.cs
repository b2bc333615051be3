/*
 * Reads a drop record's id, item, count, chance and three string lists from the node's metadata,
 * and registers them all with the drop variable service in a single AddRecord call.
 */
using System;
using System.Linq;
using GoliathScriptMachine;
using SydaVio.Main.Services;
using SydaVio.Profile;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class AddDropRecordAction : ScriptNode
	{
		public override void Do()
		{
			string id = GetValueMeta("id") as string;
			string item = GetValueMeta("item") as string;
			string count = GetValueMeta("count") as string;
			string chance = GetValueMeta("chance") as string;
			// Each array element that is not a string becomes null through the as-cast instead of
			// throwing.
			string[] entities = GetArrayValueMeta("entity_type").Select(x => x as string).ToArray();
            string[] family = GetArrayValueMeta("biom_group").Select(x => x as string).ToArray();
            string[] phases = GetArrayValueMeta("phases").Select(x => x as string).ToArray();

			// Item and count are joined with a colon, so "gem" and "3" give "gem:3". Chance must
			// be integer text, or Int32.Parse throws before the record is added.
			Core.GameController.Service<DropVariableService>().AddRecord(id, item + ":" + count, entities, family, phases, Int32.Parse(chance));
		}
	}
}
