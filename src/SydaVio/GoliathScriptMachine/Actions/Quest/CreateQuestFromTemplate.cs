/*
 * Creates a quest from an XML template, registers it and stores its ids in the global context for
 * later actions. Before that, the pack's values are copied into the context. The pack is found
 * through "pack_id" and may be absent, in which case the owner values are null. CheckAutoTrack
 * then decides whether the new quest is auto-tracked.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Quest 
{
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.QuestSystem;
	using SydaVio.QuestSystem.Quests;
	using System.IO;

	class CreateQuestFromTemplate : QuestPackNode
	{
		public override void Do()
		{
			string questPackId = this.GetStringFromContextRecursively("pack_id");
			QuestPack pack = null;
			if (!string.IsNullOrEmpty(questPackId)) {
				pack = GameController.Service<QuestStoryManager>().GetPack(questPackId);
			}

			this.CopyAllToContext(pack);

			parent_machine.globalContext["owner"] = pack?.ownerName;

			QuestSystem questSystem = GameController.Service<QuestSystem>();

			string templatePath = this.GetValueMeta("template") as string;
			// A template path that does not exist as given is retried inside the pack's directory.
			// For example, "t.xml" with directory "arena" becomes
			// "data/config/qpacks/arena/t.xml". Without a pack, the path is used unchanged.
			if (pack != null && !File.Exists(PathUtils.GetPath(templatePath)))
			{
				templatePath = "data/config/qpacks/" + pack.directoryName + "/" + templatePath;
			}

			IQuestInterface questInterface = questSystem.DeserializeXMLTemplate(templatePath, parent_machine.globalContext);
			questInterface.SetExp(int.Parse(this.GetStringValueForPack("exp", "0")));
			questInterface.SetAdditionalStringVariables(new System.Collections.Hashtable() { { "owner", pack?.ownerName } }, true);

			this.CheckAutoTrack(questInterface, pack?.GetOwnerId(0), pack);

			questSystem.RegisterQuest(questInterface);

			parent_machine.globalContext["quest_id"] = questInterface.GetId();
			// The template must contain a quest tagged "main", because its id is read without a
			// null check; the "return" tag is optional.
			parent_machine.globalContext["main_quest_id"] = questInterface.FindQuestWithTag("main").GetId();
			if (questInterface.FindQuestWithTag("return") != null) {
				parent_machine.globalContext["return_quest_id"] = questInterface.FindQuestWithTag("return").GetId();
			}
		}

		/// <summary>
		/// Turns on auto-tracking when the pack's "autotrack" value is "true". Otherwise, it does
		/// so when the currently tracked quest has a target whose object id equals ownerId; the
		/// first match ends the search.
		/// </summary>
		public void CheckAutoTrack(IQuestInterface questInterface, string ownerId, QuestPack pack) {
			if (pack != null && pack.GetValueFromPack("autotrack") == "true" && questInterface != null) {
				questInterface.SetAutoTrack();
				return;
			}

			var trackQuest = GameController.Service<QuestSystem>().GetTrackingQuest();
			if (trackQuest != null) {
				var targets = trackQuest.GetTrackingTarget();
				if (targets != null) {
					foreach (var target in targets) {
						if (target != null && target.GetObjectId() == ownerId) {
							questInterface.SetAutoTrack();
							break;
						}
					}
				}
			}
		}
	}
}
