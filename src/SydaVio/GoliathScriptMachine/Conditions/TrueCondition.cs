/*
 * Always passes, and it has no Not handling, so it cannot be inverted.
 */
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions
{
    public class TrueCondition : ScriptNode
    {
        public override bool Check()
        {
            return true;
        }
    }
}
