/*
 * Shows an urgent notification card whose header and description come straight from metadata. The
 * other two arguments are passed as null.
 */
using GoliathScriptMachine;
using SydaVio;
using SydaVio.Main.Services;
using SydaVio.Profile;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions
{
	public class ShowNotificationAction : ScriptNode
	{
		public override void Do()
		{
			Core.GameController.Service<NotificationService>().ShowCard(GetValueMeta("header") as string, GetValueMeta("description") as string, null, NotificationCard.ePriority.URGENT, null);
		}
	}
}
