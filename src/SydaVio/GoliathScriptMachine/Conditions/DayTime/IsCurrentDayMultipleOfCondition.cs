/*
 * Condition that is true when the current day is divisible by "multiple"; the result is inverted
 * when "Not" is "true".
 */
using SydaVio.Core;
using SydaVio.Services;

namespace SydaVio.GoliathScriptMachine.Conditions.DayTime
{
    public class IsCurrentDayMultipleOfCondition: global::GoliathScriptMachine.ScriptNode
    {
        public override bool Check()
        {
            var isOk = false;
            int multiple = int.Parse(this.GetValueMeta("multiple") as string);
            
            // For example, day 6 with multiple 3 gives true; a multiple of 0 throws on division.
            isOk = GameController.Service<DayTimeService>().currentDay % multiple == 0;
            
            if(this.GetValue("Not", "") == "true")
            {
                return !isOk;
            }
            return isOk;
        }
    }
}
