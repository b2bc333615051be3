/*
 * Reports environment prefabs that have a visibility radius but no components that make them
 * interactive.
 */
using System.Collections.Generic;
using SydaVio.ConfigTesting;

namespace SydaVio.ConfigTesting.Tests
{
	class TestWrongVisibilityRadius : ConfigTestCase
	{
		/// <summary>
		/// Run TestCase and build report
		/// </summary>
		public override void RunAndBuildReport(Report report)
		{
			base.RunAndBuildReport(report);

			IniDataAcessor table = ConfigDatabase.instance.GetTable("prefabs");
			IEnumerable<string> sections = table.GetSectionNames();

			foreach(string section in sections)
			{
				// A missing visibility_radius reads as 0 and passes this filter; only a negative
				// value skips the prefab.
				if(table.GetInt(section, "visibility_radius", 0) > -1)
				{
					TestItemIsEnviromentWithoutComponents(table, section, report);
				}

			}
		}

		private void TestItemIsEnviromentWithoutComponents(IniDataAcessor table, string section, Report report)
		{
			// Only prefabs whose require value is the environment entity type are checked.
			if(table.GetString(section, "require", "") == "SydaVio.Entities.EnviromentEntity")
			{
				string config_table = table.GetString(section, "configTable", "");
				string config_section = table.GetString(section, "configSection", section);
				string[] components = ConfigDatabase.instance.GetTable(config_table).GetStringArray(config_section, "component");
				// No components at all, or the path locker alone, counts as not interactive. The
				// component lookup uses whatever configTable name the prefab gives, which defaults
				// to empty here.
				if(components.Length == 0 || (components.Length == 1 && components[0] == "SydaVio.Components.Nature.PathLocker"))
				{
					report.AddError("Not interactive object: " + section + " but visibility_radius > 0", "prefabs/" + section);
				}
			}
		}
	}
}
