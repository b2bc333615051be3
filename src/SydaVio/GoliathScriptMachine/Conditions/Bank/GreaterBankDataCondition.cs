/*
 * Compares an integer kept in the machine's global context under the configured id against a
 * parsed threshold, and passes when the stored value is strictly greater. Not inverts the result.
 */
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Conditions.Bank
{
    public class GreaterBankDataCondition : QuestPackNode
    {
        public override bool Check()
        {
            bool executed = false;
            string id = (this.GetValueMeta("id") as string);
            int test = int.Parse(this.GetValueMeta("value") as string);

            int inBankValue = 0;

            if (this.parent_machine.globalContext.ContainsKey(id)) {
                // A missing key or unparsable text leaves inBankValue at 0, so a threshold of -1
                // then passes and a threshold of 0 fails.
                int.TryParse(this.parent_machine.globalContext[id], out inBankValue);
            }


            executed = inBankValue > test;


            if (this.GetValue("Not", "") == "true") { return !executed; } else { return executed; }
        }
    }
}
