/*
 * Quest made of subquests that all run at once. Each event goes to every unfinished subquest, and
 * the parent is complete when all of them are. Subquests are created by name from the config
 * sequence and saved by their position in that list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Core;

namespace SydaVio.Services.Quest.Custom  {
	public class ParallelQuest : Quest {
		// Subquest list
		private List<Quest> subQuests = new List<Quest>();

		public ParallelQuest(string name, QuestManager questManager) : base(name, questManager) {
			string[] sequence = config.GetStringArray("sequence");
			sequence.ToList().ForEach(x => {
					subQuests.Add(questManager.CreateQuestByName(x));
				}
			);
		}

		/// <summary>
		/// Resolves subquest poiId prefixes: "guid:X" becomes X, and "entity:X" becomes the GUID of
		/// the nearest storage found for X near the player, if one is found; other forms are left
		/// unchanged.
		/// </summary>
		public override void OnServiceStart() {
			for (var i = 0; i < subQuests.Count; i++) {
				if (!string.IsNullOrEmpty(subQuests[i].poiId)) {
					string[] parts = subQuests[i].poiId.Split(new char[] { ':' },
					                                          System.StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length > 1) {
						switch (parts[0]) {
							case "guid":
								subQuests[i].poiId = parts[1];
								break;
							case "entity":
								var spaceStorage = GameController.instance.streamController.FindNearestStorage(parts[1],
									GameController.instance.playerEntity.transform.position);
								if (spaceStorage != null) {
									subQuests[i].poiId = spaceStorage.GetGUID();
								}
								break;
						}
					}
				}
			}
		}
		
		public override void DeselectQuest() {
			isShow = false;
			for (var i = 0; i < subQuests.Count; i++) {
				subQuests[i].DeselectQuest();
			}
		}

		public override void Select() {
			isShow = true;
			for (var i = 0; i < subQuests.Count; i++) {
				subQuests[i].Select();
			}
		}
		
		// Process event
		public override bool ProcessEvent(QuestEvent qEvent) {
			base.ProcessEvent(qEvent);
			foreach (var subQuest in subQuests) {
				// Finished subquests are skipped, so each one completes and is marked isOld once.
				if (subQuest.isOld) continue;
				if (subQuest.IsComplete()) continue;
				subQuest.ProcessEvent(qEvent);
				if (subQuest.IsComplete() && !subQuest.isOld) {
					if (isShow) subQuest.DeselectQuest();
					subQuest.isOld = true;
				}
			}

			// Always reports progress, so QuestManager raises its progress event for every event
			// while this quest is active.
			return true;
		}

		// Test quest complete or not
		public override bool IsComplete() {
			// An empty subquest list counts as complete.
			return subQuests.All(x => x.IsComplete());
		}
		
		public override void Save(Hashtable dt) {
			base.Save(dt);

			Hashtable subQuestsData = new Hashtable();
			
			for (var i = 0; i < subQuests.Count; i++) {
				Hashtable q = new Hashtable{{"name", subQuests[i].GetName()}};
				subQuests[i].Save(q);
				subQuestsData.Add(i, q);
			}
			dt.Add("subQuests", subQuestsData);
		}

		public override void Load(Hashtable dt) {
			base.Load(dt);
			var subQuestsData = dt["subQuests"] as Hashtable;
			foreach (DictionaryEntry item in subQuestsData) {
				if (item.Value is Hashtable) {
					Hashtable data = (Hashtable)item.Value;
					string name = (string)data["name"];
					// Saved data is matched by index, so the config sequence must keep the same
					// order between save and load.
					subQuests[(int)item.Key].Load(data);
				}
			}
		}

		// Get subquests for display in notify
		public override Quest[] GetObjectives() {
			return subQuests.ToArray();
		}

		// Get list of components for display in log window
		public override List<Quest> GetQuests() {
			return subQuests;
		}
	}
}
