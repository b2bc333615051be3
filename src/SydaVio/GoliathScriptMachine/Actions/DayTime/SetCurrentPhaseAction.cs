/*
 * Script node that sets the day-time service's clock to the whole hour given by "hours";
 * non-integer text throws.
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Services;

namespace SydaVio.GoliathScriptMachine.Actions.DayTime
{
    class SetCurrentPhaseAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            string hours = GetValueMeta("hours") as string;
			GameController.Service<DayTimeService>().SetHours(int.Parse(hours));
        }
    }
}
