/*
 * Runs a fixed list of configuration checks and collects their findings in one Report.
 * ConfigTestManager.Run hands the same Report to each ConfigTestCase in array order. It then
 * deletes data/config_errors.log and, only if errors were added, logs them to the Unity console
 * and writes them back to that file. So a missing log after a run means no errors were found.
 */
using SydaVio.Core;
using System.Collections.Generic;
using System.Text;
using System.IO;
using SydaVio.ConfigTesting.Tests;

namespace SydaVio.ConfigTesting
{
	public class Report
	{
		public struct sReportError
		{
			public string message;
			public string filename;
		}

		/// <summary>
		/// Entries keep insertion order, and both output methods write one "label:message" line per
		/// entry.
		/// </summary>
		private readonly List<sReportError> errors = new List<sReportError>();

		public Report()
		{

		}

		public void AddError(string message, string filename)
		{
			this.errors.Add(new sReportError
			{
				message = message,
				filename = filename
			});
		}

		public bool HasErrors()
		{
			return this.errors.Count > 0;
		}

		public void Print()
		{
			
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.AppendLine("Configuration files contains errors:");
			foreach (Report.sReportError current in this.errors)
			{
				string filename = current.filename;
				stringBuilder.AppendLine(string.Format("{0}:{1}", filename, current.message));
			}
			// All errors go out as a single LogError call, not one call per entry.
			UnityEngine.Debug.LogError(stringBuilder);
		}

		public void PrintFile(string path)
		{

			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.AppendLine("Configuration files contains errors:");
			foreach (Report.sReportError current in this.errors)
			{
				string filename = current.filename;
				stringBuilder.AppendLine(string.Format("{0}:{1}", filename, current.message));
			}
			System.IO.File.WriteAllText(path, stringBuilder.ToString());
		}
	}

	public class ConfigTestCase
	{
		public ConfigTestCase()
		{
		}

		/// <summary>
		/// Does nothing by default. Subclasses override it and add any problems they find to the
		/// shared report.
		/// </summary>
		public virtual void RunAndBuildReport(Report report) { }
	}

	public class ConfigTestManager
	{
		private ConfigTestCase[] testCases;

		public ConfigTestManager()
		{
			this.testCases = new ConfigTestCase[] {
				new TestNotUsedSectionInNature(),
				new TestLootsetsDatabase(),
				new TestLootsetUsing(),
				new TestCraftRecipesDatabase(),
				new TestPrefabWithoutConfigs(),
				new TestWrongVisibilityRadius(),
				new TestLootsetOnNonInteractiveObjects()
			};
		}

		public void Run()
		{
			Report report = new Report();
			foreach (var test in testCases)
			{
				test.RunAndBuildReport(report);
			}

			string path = PathUtils.GetPath("data/config_errors.log");

			// Deleting the old log first keeps a stale log from outliving a clean run.
			if (System.IO.File.Exists(path))
			{
				System.IO.File.Delete(path);
			}

			if (report.HasErrors())
			{
				report.Print();
				report.PrintFile(path);
			}

		}
	}
}
