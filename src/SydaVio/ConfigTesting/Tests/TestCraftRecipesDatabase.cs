/*
 * Checks the craft table: each recipe section must be named after a known item, and each item
 * listed in its require array must be known too.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SydaVio.ConfigTesting.Tests
{
	class TestCraftRecipesDatabase : ConfigTestCase
	{
		/// <summary>
		/// Run TestCase and build report
		/// </summary>
		public override void RunAndBuildReport(Report report)
		{
			base.RunAndBuildReport(report);

			IniDataAcessor table = ConfigDatabase.instance.GetTable("craft");
			IEnumerable<string> sections = table.GetSectionNames();

			foreach(string section in sections)
			{
				TestItemExistance(table, section, report);
			}
		}

		private void TestItemExistance(IniDataAcessor table, string section, Report report)
		{
			// The recipe section name is itself looked up as an item.
			if(IsItemCorrupt(section))
			{
				report.AddError("Recipe doesn't exists in items: " + section, "craft/" + section);
			}

			string[] item_sets = table.GetStringArray(section, "require");
			foreach(var i in item_sets)
			{
				// Entries look like name:count, and only the part before the first colon is
				// checked, so "wood:3" checks "wood".
				string[] item_item_split = i.Split(':');
				string item_name = item_item_split[0];
				if(IsItemCorrupt(item_name))
				{
					report.AddError("Item doesn't exists: " + item_name, "lootset/" + section);
				}
			}		

		}

		/// <summary>
		/// An item counts as known only when the items table gives it a non-empty name and the
		/// prefabs table gives it a non-empty bundle.
		/// </summary>
		private bool IsItemCorrupt(string item)
		{
			return string.IsNullOrEmpty(ConfigDatabase.instance.GetTable("items").GetString(item, "name", "")) || string.IsNullOrEmpty(ConfigDatabase.instance.GetTable("prefabs").GetString(item, "bundle", ""));
		}


	}
}
