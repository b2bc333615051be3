/*
 * Passes when the STATE meta string is exactly "BECOMEINVISIBLE". The comparison is
 * case-sensitive, and Not inverts the result.
 */
using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.EntityBased
{	
	public class StateIsBecomeInvisibleCondition : ScriptNode
	{

		public override bool Check()
		{
			bool res = false;

			string state = GetMeta("STATE") as string;

			res = ( state == "BECOMEINVISIBLE" );

			if (this.GetValue("Not", "") == "true"){ return !res; }else{ return res; }
		}
	}
}
