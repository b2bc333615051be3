/*
 * Passes when MoneyService reports that the configured count can be decreased. An unparsable count
 * becomes 0, and Not inverts the result.
 */
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Conditions.Money
{
    class IsHaveMoney : QuestPackNode
    {
        public override bool Check()
        {
            bool result = false;           
            string count = GetValueMeta("count") as string;
            int number = 0;
            int.TryParse(count,out number);
            result = GameController.Service<Services.Money.MoneyService>().CanDecrease(number);
            if (this.GetValue("Not", "") == "true") { return !result; } else { return result; }
        }
    }
}
