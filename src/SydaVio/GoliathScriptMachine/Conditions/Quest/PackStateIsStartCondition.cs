/*
 * Passes when the PACKSTATE meta string is exactly "RUNSTART". The comparison is case-sensitive,
 * and Not inverts the result.
 */
using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.Quest
{	
	public class PackStateIsStartCondition : ScriptNode
	{

		public override bool Check()
		{
			bool res = false;

			string packState = GetMeta("PACKSTATE") as string;

			res = ( packState == "RUNSTART" );

			if (this.GetValue("Not", "") == "true"){ return !res; }else{ return res; }
		}
	}
}
