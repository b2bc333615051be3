using System;
using System.Collections;
using SydaVio.Helpers;

namespace SydaVio.Services.Quest.Custom  {
	public class FindQuest : Quest {
		private string eventName;
		private string[] eventParams;
		private bool isComplete;

		/**
		 * Event name - event for trigger complete
		 * Event param - event params, shoud must equals with selected event params
		 */
		public FindQuest(string name, QuestManager questManager) : base(name, questManager) {
			eventName = config.GetString("target_event", "");
			eventParams = config.GetStringArray("target_event_param");
		}
		
		public Hashtable GetStringVars() {
			return new Hashtable{
				{"ISCOMPLETE", isComplete ? "Completed" : "In Progress"}
			};
		}
		
		/**
		 * Get quest objective for display in log
		 */
		public override string GetObjectiveText() {
			// The ISCOMPLETE placeholder is filled in the objective and description. The header is
			// not templated.
			return StringHelper.Template(
				TranslationsDataBase.GetString(config.GetString("objective", ""), true), GetStringVars()
			);
		}
		
		/**
		 * Get quest description for display in log
		 */
		public override string GetDescription() {
			return StringHelper.Template(
				TranslationsDataBase.GetString(config.GetString("description", ""), true), GetStringVars()
			);
		}

		/**
		 * Get quest header for display in log
		 */
		public override string GetHeader() {
			return TranslationsDataBase.GetString(config.GetString("header", ""), true);
		}

		/**
		 * Processing event
		 */
		public override bool ProcessEvent(QuestEvent qEvent) {
			base.ProcessEvent(qEvent);

			// A single matching event completes the quest; there is no counter.
			if(qEvent.MatchOr(eventName, eventParams)) {
				isComplete = true;
				return true;
			}

			// Forces completion when the event's first param equals this quest's name.
			if (qEvent.eventName == "FORCE_COMPLETE_QUEST" && qEvent.eventParams[0] == name) {
				isComplete = true;
				return true;
			}

			return false;
		}

		/**
		 * Check quest or not
		 */
		public override bool IsComplete() {
			return isComplete || base.IsComplete();
		}

		public override void Save(Hashtable dt) {
			base.Save(dt);
			// The bool is stored under "eventCount". Load reads the same key and casts it to bool,
			// so both must change together.
			dt.Add("eventCount", isComplete);
		}

		public override void Load(Hashtable dt) {
			base.Load(dt);
			isComplete = (bool)dt["eventCount"];
		}

		/**
		 * Get event name for global hint display in log window
		 */
		public override string GetEventName() {
			return eventName;
		}
	}
}
