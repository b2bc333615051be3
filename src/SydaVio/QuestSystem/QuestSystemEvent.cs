/*
 * Holds one named quest event with string parameters and tests it against a quest's expected name
 * and parameters, either position by position or by any shared value.
 */
using System.Linq;

namespace SydaVio.QuestSystem {
	public class QuestSystemEvent {
		public string eventName;
		public string[] eventParams;

		public override string ToString(){
			return eventName.ToString() + eventParams.ToString();
		}

		public QuestSystemEvent(string eventName, params string[] eventParams){
			this.eventName = eventName;
			this.eventParams = eventParams;
			// An explicit null passed as params becomes an empty array, so the Length checks below
			// work.
			if (this.eventParams == null){
				this.eventParams = new string[0];
			}
		}

		public bool MatchAnd(string name, string[] parameters){
			if (eventName != name)
				return false;
			if (eventParams.Length != parameters.Length)
				return false;

			for (int i = 0; i < eventParams.Length; i++){
				// A '#' in the pattern lists alternatives: "wolf#bear" matches an event parameter
				// "bear", while "wolf" without '#' must match exactly.
				if (parameters[i].Contains("#")){
					string[] variants = parameters[i].Split('#');
					bool found = false;
					foreach (string variant in variants){
						if (variant == eventParams[i]){
							found = true;
							break;
						}
					}
					if (!found)
						return false;
				} else if (eventParams[i] != parameters[i]){
					return false;
				}
			}
			return true;
		}

		public bool MatchOr(string name, string[] parameters){
			if (eventName != name)
				return false;
			// True when any event parameter equals any pattern value; '#' alternatives are not
			// expanded, and an event with no parameters never matches.
			if (eventParams.Any(t1 => parameters.Any(t => t1 == t)))
				return true;
			return false;
		}
	}
}
