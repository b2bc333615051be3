/*
 * Condition that is true when the whole part of the current phase time equals "hours"; the result
 * is inverted when "Not" is "true".
 */
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Conditions.DayTime
{
    public class IsHoursEqualsCondition : global::GoliathScriptMachine.ScriptNode
    {
        public override bool Check()
        {
            var isOk = false;
            var hours = int.Parse(this.GetValueMeta("hours") as string);
            
            // Flooring means a phase time of 5.9 matches hours 5.
            isOk = Mathf.FloorToInt(GameController.Service<DayTimeService>().currentPhaseTime) == hours;
            if(this.GetValue("Not", "") == "true")
            {
                return !isOk;
            }
            return isOk;
        }
    }
}
