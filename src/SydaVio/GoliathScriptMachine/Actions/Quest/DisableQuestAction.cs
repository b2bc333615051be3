/*
 * Hides every quest carrying the given tag, both from tracking and from view, and reports each
 * change to the quest system.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.QuestSystem.Quests;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions.Quest 
{
	internal class DisableQuestAction : QuestPackNode 
	{
		public override void Do()
		{			
			var tag = GetValueMeta("tag") as string;
			var m = GameController.Service<QuestSystem.QuestSystem>();
			var quests =  m.GetQuestsByTag(tag);
			foreach(var q in quests)
			{
				q.SetTrackingVisible(false);
				q.SetVisible(false);
				// OnStatusChanged is called for each quest after both visibility flags are set.
				m.OnStatusChanged(q);
			}
		}
	}
}
