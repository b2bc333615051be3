/*
 * Reports prefabs whose configuration is missing or trivial. A prefab fails when its config
 * section cannot be found, when that section is empty, or when its only key is the path locker
 * component. Sections named EmptyEntity are exempt from the empty rule, and sections named
 * PathLockerEntity from the path locker rule.
 */
using System.Xml.Serialization;
using System.Linq;

namespace SydaVio.ConfigTesting.Tests
{
	class TestPrefabWithoutConfigs : ConfigTestCase
	{
		/// <summary>
		/// Run TestCase and build report
		/// </summary>
		public override void RunAndBuildReport(Report report)
		{
			base.RunAndBuildReport(report);

			IniDataAcessor prefabs_table = ConfigDatabase.instance.GetTable("prefabs");
			string[] prefabs_section = prefabs_table.GetSectionNames().ToArray();

			foreach(string prefab_name in prefabs_section)
			{
				string config_table = prefabs_table.GetString(prefab_name, "configTable", "");
				string config_section = prefabs_table.GetString(prefab_name, "configSection", prefab_name);
				IniSectionAccessor config_data = ConfigDatabase.instance.GetSection(config_table, config_section);
				bool isFail = false;

				isFail = (config_data == null);

				if(!isFail)
				{
					isFail = (config_data).IsEmpty() && config_section != "EmptyEntity";
				}

				if(!isFail)
				{
					// Runs only for a section with exactly one key, so a path locker alongside any
					// other key passes.
					if((config_data).GetKeys().Length == 1 && config_section != "PathLockerEntity")
					{
						isFail = (config_data).GetKeys()[0] == "SydaVio.Components.Nature.PathLocker";
					}
				}
				

				if(isFail)
				{
					report.AddError("Configuration is empty", "prefabs/" + prefab_name);
				}
			}
		}
	}
}
