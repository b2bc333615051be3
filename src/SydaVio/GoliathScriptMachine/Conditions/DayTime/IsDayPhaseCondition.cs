/*
 * Condition that is true when the current day phase name appears in the "phase" list; the result
 * is inverted when "Not" is "true".
 */
using System.Linq;
using SydaVio.Core;
using SydaVio.Services;

namespace SydaVio.GoliathScriptMachine.Conditions.DayTime
{
    public class IsDayPhaseCondition: global::GoliathScriptMachine.ScriptNode
    {
        public override bool Check()
        {
            var isOk = false;
            
            var phases = this.GetArrayValueMeta("phase").Select(x=> x as string).ToArray();
            // Matching uses exact string equality, and an empty list gives false before any
            // inversion.
            isOk = System.Array.IndexOf(phases, GameController.Service<DayTimeService>().GetCurrentPhaseName()) > -1;
            
            if(this.GetValue("Not", "") == "true")
            {
                return !isOk;
            }
            return isOk;
        }
    }
}
