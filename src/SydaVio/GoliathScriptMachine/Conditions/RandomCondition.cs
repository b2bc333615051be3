/*
 * Rolls an integer from 0 to 99 and passes when the roll is at most percent, so a percent of 30
 * passes on 31 of 100 rolls. Not inverts the result.
 */
using SydaVio.GoliathScriptMachine.Actions;
using System;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Conditions
{
    class RandomCondition : QuestPackNode 
    {
        public override bool Check()
        {
            bool invert = this.GetValue("Not", "") == "true";
            int value=0;
            int.TryParse(this.GetValueMeta("percent") as string,out value);
            return  (UnityEngine.Random.Range(0,100) <= value) == !invert;          
        }
    }
}
