/*
 * Reports nature sections that no prefab points at. For each nature section, it scans the prefabs
 * until one has configTable set to nature and a configSection equal to that section; configSection
 * defaults to the prefab's own name.
 */
using System.Xml.Serialization;
using System.Linq;

namespace SydaVio.ConfigTesting.Tests
{
	class TestNotUsedSectionInNature : ConfigTestCase
	{
		/// <summary>
		/// Run TestCase and build report
		/// </summary>
		public override void RunAndBuildReport(Report report)
		{
			base.RunAndBuildReport(report);

			IniDataAcessor table = ConfigDatabase.instance.GetTable("nature");
			var sections = table.GetSectionNames().ToArray();

			IniDataAcessor prefabs = ConfigDatabase.instance.GetTable("prefabs");
			var p_sections = prefabs.GetSectionNames().ToArray();

			foreach(string section in sections)
			{
				// Set to true once a referencing prefab is found, which ends the inner loop. It
				// stays false when no prefab refers to the section.
				bool not_exist = false;

				for(int i = 0; i < p_sections.Length && !not_exist; i++)
				{
					// The empty default means a prefab without a configTable never counts as using
					// nature.
					var configTable = prefabs.GetString(p_sections[i], "configTable", "");

					var configSection = prefabs.GetString(p_sections[i], "configSection", p_sections[i]);

					if(configTable == "nature" && configSection == section)
					{
						not_exist = true;
					}
				}

				if(!not_exist)
				{
					report.AddError("Configuration section not used", "nature/" + section);
				}
				
				
			}


		}
	}
}
