/*
 * Condition that is true when the floored current phase time is divisible by "multiple"; the
 * result is inverted when "Not" is "true".
 */
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Conditions.DayTime
{
    public class IsHoursMultipleOfCondition: global::GoliathScriptMachine.ScriptNode
    {
        public override bool Check()
        {
            var isOk = false;
            int multiple = int.Parse(this.GetValueMeta("multiple") as string);
            
            // For example, 7.5 floors to 7, which fails for multiple 2 but passes for multiple 7.
            isOk = Mathf.FloorToInt(GameController.Service<DayTimeService>().currentPhaseTime) % multiple == 0;
            if(this.GetValue("Not", "") == "true")
            {
                return !isOk;
            }
            return isOk;
        }
    }
}
