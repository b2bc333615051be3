/*
 * Passes when the STATE meta string is exactly "DEATH". The comparison is case-sensitive, and Not
 * inverts the result.
 */
using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.EntityBased
{	
	public class StateIsDeathCondition : ScriptNode
	{

		public override bool Check()
		{
			bool res = false;

			string state = GetMeta("STATE") as string;

			res = ( state == "DEATH" );
						
			if (this.GetValue("Not", "") == "true"){ return !res; }else{ return res; }
		}
	}
}
