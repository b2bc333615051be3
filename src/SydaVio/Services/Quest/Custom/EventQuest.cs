using System.Collections;
using SydaVio.Helpers;

namespace SydaVio.Services.Quest.Custom  {
	public class EventQuest : Quest {
		private string eventName = "";
		private string[] eventParams;
		/// <summary>
		/// Used when the config has no target_count.
		/// </summary>
		private int eventCount = 1;

		/**
		 * Event name - event for trigger complete
		 * Event param - event params, should must equals with selected event params
		 * Event count - how many time event should be triggered
		 */
		public EventQuest(string name, QuestManager questManager) : base(name, questManager) {
			eventName = config.GetString("target_event", "");
			eventParams = config.GetStringArray("target_event_param");
			eventCount = config.GetInt("target_count", eventCount);
		}

		
		public Hashtable GetStringVars() {
			return new Hashtable{
				{"COUNTMAX", config.GetInt("target_count", 0)},
				{"COUNTCUR", config.GetInt("target_count", 0) - eventCount},
			};
		}
		
		/**
		 * Get quest objective for display in log
		 */
		public override string GetObjectiveText() {
			return StringHelper.TemplateTranslated(
				TranslationsDataBase.GetString(config.GetString("objective", ""), true), GetStringVars()
			);
		}


		/**
		 * Get quest description for display in log
		 */
		public override string GetDescription() {
			return StringHelper.TemplateTranslated(
				TranslationsDataBase.GetString(config.GetString("description", ""), true), GetStringVars()
			);
		}
		
		/**
		 * Get quest header for display in log
		 */
		public override string GetHeader() {
			return StringHelper.TemplateTranslated(
				TranslationsDataBase.GetString(config.GetString("header", ""), true), GetStringVars()
			);
		}
		
		/**
		 * Event procesing
		 */
		public override bool ProcessEvent(QuestEvent qEvent) {
			base.ProcessEvent(qEvent);
			
			if (qEvent.MatchAnd(eventName, eventParams)) {
				if (eventParams.Length > 1) {
					// A second param is parsed as the amount each matching event counts for, e.g.
					// params ["x","3"] with count 9 completes after three events. int.Parse throws
					// if it is not a number.
					eventCount -= int.Parse(eventParams[1]);
				}
				else {
					eventCount--;
				}

				return true;
			}

			// Forces completion when the event's first param equals this quest's name. It reads
			// eventParams[0], so the event must carry at least one param.
			if (qEvent.eventName == "FORCE_COMPLETE_QUEST" && qEvent.eventParams[0] == name) {
				eventCount = 0;
				return true;
			}

			return false;
		}

		/**
		 * Check for complete
		 */
		public override bool IsComplete() {
			// The count can go below zero when an amount overshoots, so any value at or below zero
			// counts as done.
			return eventCount <= 0 || base.IsComplete();
		}

		public override void Save(Hashtable dt) {
			base.Save(dt);
			// Hashtable.Add throws on a duplicate key, so base.Save must not write "eventCount".
			dt.Add("eventCount", eventCount);
		}

		public override void Load(Hashtable dt) {
			base.Load(dt);
			// Expects the key saved by Save, boxed as an int.
			eventCount = (int)dt["eventCount"];
		}
	}
}
