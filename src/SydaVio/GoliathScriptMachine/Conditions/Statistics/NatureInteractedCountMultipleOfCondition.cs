/*
 * Passes when killsCount is positive and an exact multiple of the parsed multiple; for example, 6
 * with a multiple of 3 passes and 7 does not. Not inverts the result.
 */
using SydaVio.Core;
using SydaVio.GoliathScriptMachine.Conditions.GlobalBank;
using SydaVio.GoliathScriptMachine.Conditions.Places;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services;
using System.Linq;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.Statistics
{
    public class NatureInteractedCountMultipleOfCondition : ScriptNode
    {
        public override bool Check()
        {
            bool executed = false;
            string[] enemy=this.GetArrayValueMeta("nature").Select(x=>x as string).ToArray();            
            
            int multiple=1;
            // int.TryParse writes 0 on failure, which replaces the initial 1, so a missing or
            // unparsable multiple becomes 0.
            int.TryParse(this.GetValueMeta("multiple") as string,out multiple);

            int killsCount=0;           

            if (killsCount > 0)
            {
                if (killsCount % multiple == 0) { executed = true; };
            }

            if (this.GetValue("Not", "") == "true") { return !executed; } else { return executed; }
        }
    }
}
