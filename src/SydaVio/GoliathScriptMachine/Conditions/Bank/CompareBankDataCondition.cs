/*
 * Passes when the parent machine's global context holds the configured id with a value exactly
 * equal to the configured data string. A missing id counts as a mismatch, and Not inverts the
 * result.
 */
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Conditions.Bank
{
    public class CompareBankDataCondition : QuestPackNode
    {
        public override bool Check()
        {
            bool executed = false;
            string id = (this.GetValueMeta("id") as string);
            string test = (this.GetValueMeta("data") as string);

            string inBankValue = "";

            if (this.parent_machine.globalContext.TryGetValue(id, out inBankValue))
            {
                executed = inBankValue == test;
            }


            if (this.GetValue("Not", "") == "true") { return !executed; } else { return executed; }
        }
    }
}
