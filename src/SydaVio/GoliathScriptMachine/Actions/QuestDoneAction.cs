/*
 * Marks the quest named by the "quest" metadata as complete in the quest manager. The call is
 * skipped when no string value is present.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Services.Quest;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class QuestDoneAction : ScriptNode
	{
		public override void Do()
		{
			string quest = GetValueMeta("quest") as string;
			if (quest != null) GameController.instance.serviceManager.GetService<QuestManager>().CompleteQuest(quest);
		}
	}
}
