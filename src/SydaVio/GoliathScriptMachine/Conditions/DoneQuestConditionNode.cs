/*
 * Same counting check as the current-quest condition, but run against the quest manager's done
 * quests, so it passes once the listed names are all matched among finished quests; "Not" set to
 * "true" flips it.
 */
using System;
using GoliathScriptMachine;
using System.Linq;
using SydaVio.Core;
using SydaVio.Services.Quest;
using SydaVio.Services;

namespace SydaVio.GoliathScriptMachine.Conditions
{
	internal class DoneQuestConditionNode : ScriptNode
	{
		public override bool Check()
		{
			bool isNot = GetValue("Not", "") == "true";

			var allQuests = GameController.Service<QuestManager>().GetDoneQuests();
			string[] nameQuests = GetArrayValue("quests");
			var count = nameQuests.Length;

			for (int i = 0; i < nameQuests.Length; i++)
			{
				if (nameQuests[i].Contains("$$"))
				{
					var data = GetMeta(nameQuests[i]);
					if (data == null) nameQuests[i] = "";
					else nameQuests[i] = data as string;
				}
				for (int j = 0; j < allQuests.Count; j++)
				{
					if (allQuests[j].GetName() == nameQuests[i])
					{
						count -= 1;
					}
				}
			}
			// count <= 0 means the matches reached the list length; e.g. three names with two done
			// leave 1, which passes only under Not.
			if (isNot) return count > 0;
			else return count <= 0;
		}
	}
}
