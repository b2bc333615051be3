/*
 * Cross-checks lootsets in both directions. Each section of the lootsets table must be referenced
 * by some prefab's config, and each reference must name an existing section. GetAllUsedLootSets
 * gathers the references by following each prefab to its config section, and RunAndBuildReport
 * compares that list with the section names.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
namespace SydaVio.ConfigTesting.Tests
{
	class TestLootsetUsing : ConfigTestCase
	{
		/// <summary>
		/// Run TestCase and build report
		/// </summary>
		public override void RunAndBuildReport(Report report)
		{
			base.RunAndBuildReport(report);

			//Все правильные записи Lootset

			IniDataAcessor lootset_table = ConfigDatabase.instance.GetTable("lootsets");
			string[] lootset_sections = lootset_table.GetSectionNames().ToArray();


			//Список используемых в природных объектах луткаретов
			string[] used_lootsets = GetAllUsedLootSets();



			//Перебираем каждую запись Lootset и проверяем, используется ли она где-либо
			foreach(string lootset in lootset_sections)
			{
				if(Array.IndexOf(used_lootsets, lootset) < 0)
				{
					report.AddError("Lootset not used: " + lootset, "lootsets/" + lootset);
				}
			}


			//Перебираем каждый ключ Lootset и проверяем наличие такого лутсета
			foreach(string used_lootset in used_lootsets)
			{
			    // The used list can hold duplicates, so a missing lootset referenced twice is
			    // reported twice.
			    if (Array.IndexOf(lootset_sections, used_lootset) < 0)
				{
					report.AddError("Lootset doesn't exists: " + used_lootset, "prefabs/nature/buildings:" + used_lootset);
				}
			}

		}

		private string[] GetAllUsedLootSets()
		{
			List<string> lootsets = new List<string>();
			IniDataAcessor prefabs_table = ConfigDatabase.instance.GetTable("prefabs");



			foreach(string prefab_section in prefabs_table.GetSectionNames())
			{
				// A prefab without configTable is read from nature, and one without configSection
				// is read from the section named after the prefab.
				string config_table = prefabs_table.GetString(prefab_section, "configTable", "nature");
				string config_section = prefabs_table.GetString(prefab_section, "configSection", prefab_section);
				IniSectionAccessor section_data = ConfigDatabase.instance.GetSection(config_table, config_section);
				// Prefabs that point at a missing config section add nothing to the list.
				if(section_data == null)
				{
					continue;
				}

				string lootset_name = section_data.GetString("lootset", "");

				if(!string.IsNullOrEmpty(lootset_name))
				{
					lootsets.Add(lootset_name);
				}

				//Если config_section содержит "разделы"

				string[] section_keys = ConfigDatabase.instance.GetTable(config_table).GetAllSectionKeys(config_section);
				if(section_keys != null)
				{
					foreach(string section_key in section_keys)
					{
						// Each key of the section is also read as a comma-separated action list.
						// An entry such as "Drop:oak_loot" adds oak_loot, while entries whose
						// colon sits at position 0, or with nothing after the colon, are ignored.
						string actions = section_data.GetString(section_key, "");
						string[] split_actions = actions.Split(new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);
						foreach(string action in split_actions)
						{
							if(action.IndexOf(':') > 0)
							{
								string[] command_data = action.Split(new char[]{ ':' }, StringSplitOptions.RemoveEmptyEntries);
								
								if(command_data.Length > 1)
								{
									if(command_data[0] == "Drop")
									{
										lootsets.Add(command_data[1]);
									}
								}
								
							}
							
						}
						
					}
				}
				




			}

			return lootsets.ToArray();
		}
	}
}
