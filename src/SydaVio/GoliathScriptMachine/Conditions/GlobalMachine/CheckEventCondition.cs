/*
 * Passes when the EVENT value set on the node matches the EVENT meta of the current check. Both
 * are upper-cased first, so case is ignored, and Not inverts the result.
 */
using SydaVio.Core;
using System;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.GlobalMachine 
{   
	public class CheckEventCondition : ScriptNode
	{
              

        public override bool Check()
		{
			bool executed = false;
			
            string test=GetValueMeta("EVENT") as string;
            string current = GetMeta("EVENT") as string;
           
            if (test.ToUpper() == current.ToUpper())
            {
                executed = true;
            }

            if (this.GetValue("Not", "") == "true") { return !executed; } else { return executed; }
        }
	}
}
