/*
 * Unlocks worlds from "from" to "to" in the current profile, with both values parsed as integers,
 * and then shows the world-unlock notification card.
 */
using SydaVio.Profile;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class UnlockWorldAction : QuestPackNode
    {
		public override void Do()
		{
			int from = int.Parse(GetValueMeta("from") as string);
			int to = int.Parse(GetValueMeta("to") as string);

			UserProfileManager.GetInstance().GetCurrentProfile().UnlockWorld(from, to);
			Core.GameController.Service<SydaVio.Main.Services.NotificationService>().ShowCard("_NARRATIVE_WORLD_UNLOCK_HEADER", "_NARRATIVE_WORLD_UNLOCK_DESCRIPTION");

		}
	}
}
