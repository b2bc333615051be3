/*
 * Flags nature sections that set a lootset without being fully interactive. A section passes when
 * isInteract is true and its component array lists both the interact receiver and the drop
 * manager. Otherwise, any non-empty lootset value on it is reported.
 */
using System;
using System.Linq;

namespace SydaVio.ConfigTesting.Tests
{
	class TestLootsetOnNonInteractiveObjects : ConfigTestCase
	{
		/// <summary>
		/// Run TestCase and build report
		/// </summary>
		public override void RunAndBuildReport (Report report)
		{
			base.RunAndBuildReport (report);


			IniDataAcessor nature_table = ConfigDatabase.instance.GetTable ("nature");
			string[] nature_sections = nature_table.GetSectionNames ().ToArray ();


			foreach (string nature_section in nature_sections) {

				bool isInteractive = nature_table.GetBool (nature_section, "isInteract", false);
				bool isContainsInteractiveComponent = IsContainComponent ("nature", nature_section, "SydaVio.Components.Nature.InteractReceiverComponent");
				bool isContainsLoot = IsContainComponent ("nature", nature_section, "SydaVio.Components.General.DropManagerComponent");
				string arg = nature_table.GetString (nature_section, "lootset", "");

				// Meeting all three conditions skips the lootset check entirely.
				if (isInteractive && isContainsInteractiveComponent && isContainsLoot)
					continue;

				if (!string.IsNullOrEmpty (arg)) {
					report.AddError ("Entity have lootset but not interactive: " + arg, "nature/" + nature_section);
				}


			}

		}

		/// <summary>
		/// Matches whole strings in the section's component array, so a partial class name does not
		/// count.
		/// </summary>
		public bool IsContainComponent(string table, string section, string component)
		{
			
			string[] components = ConfigDatabase.instance.GetTable(table).GetStringArray(section, "component");
			if (Array.IndexOf(components, component) > -1)
				return true;
			return false;

		}
	}
}
