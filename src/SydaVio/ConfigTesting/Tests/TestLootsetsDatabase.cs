/*
 * Checks that each item named in a lootset exists. Each lootsets section holds a set array whose
 * entries are comma-separated name:count lists. The name before the first colon must have a
 * non-empty name in the items table and a non-empty bundle in the prefabs table.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SydaVio.ConfigTesting.Tests
{
	class TestLootsetsDatabase : ConfigTestCase
	{
		/// <summary>
		/// Run TestCase and build report
		/// </summary>
		public override void RunAndBuildReport(Report report)
		{
			base.RunAndBuildReport(report);

			IniDataAcessor table = ConfigDatabase.instance.GetTable("lootsets");
			IEnumerable<string> sections = table.GetSectionNames();

			foreach(string section in sections)
			{
				TestItemExistance(table, section, report);
			}
		}

		private void TestItemExistance(IniDataAcessor table, string section, Report report)
		{
			string[] item_sets = table.GetStringArray(section, "set");
			foreach(var i in item_sets)
			{
				// An entry such as "iron:2,stone:1" yields iron and stone, and empty pieces left
				// by stray commas are dropped.
				string[] item_set = i.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

				if(item_set.Length == 0)
				{
					continue;
				}
				foreach(var item_item in item_set)
				{
					string[] item_item_split = item_item.Split(':');
					string item_name = item_item_split[0];
					if(string.IsNullOrEmpty(ConfigDatabase.instance.GetTable("items").GetString(item_name, "name", "")) || string.IsNullOrEmpty(ConfigDatabase.instance.GetTable("prefabs").GetString(item_name, "bundle", "")))
					{
						report.AddError("Item doesn't exists: " + item_name, "lootset/" + section);
					}
				}
				
			}		

		}
	}
}
