/*
 * A named event with string parameters that quests test against. MatchAnd requires the same name,
 * the same parameter count, and a match at every position, where a pattern containing "#" lists
 * alternatives. MatchOr requires the same name and any event parameter equal to any pattern.
 */
using System.Linq;

namespace SydaVio.Services.Quest
{
    public class QuestEvent
    {
        public string eventName;
        public string[] eventParams;

        public QuestEvent(string eventName, string[] eventParams)
        {
            this.eventName = eventName;
            this.eventParams = eventParams;
            // Null parameters become an empty array so the match methods can read Length without a
            // null check.
            if (this.eventParams == null)
            {
                this.eventParams = new string[0];
            }
        }

        public bool MatchAnd(string name, string[] parameters)
        {
            if (eventName != name) return false;
            if (!(eventParams.Length == parameters.Length)) return false;
            for (int i = 0; i < eventParams.Length; i++)
            {
                // The parameter at this position matches if it equals any "#"-separated
                // alternative. For example, pattern "wood#stone" matches the event parameter
                // "stone".
                if (parameters[i].Contains("#"))
                {
                    string[] strs = parameters[i].Split('#');
                    bool useStr = false;
                    foreach (string f in strs)
                    {
                        if (f == eventParams[i])
                        {
                            useStr = true;
                            break;
                        }
                    }
                    if (!useStr) return false;                    
                }
                else if (eventParams[i] != parameters[i])
                {
                    return false;
                }
            }
            return true;
        }

        public bool MatchOr(string name, string[] parameters)
        {
            if (eventName != name) return false;
            for (int i = 0; i < eventParams.Length; i++)
            {
                // Positions are ignored here: event parameters ["axe"] match patterns
                // ["sword","axe"]. An event with no parameters never matches.
                foreach (string t in parameters.Where(t => eventParams[i] == t))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
