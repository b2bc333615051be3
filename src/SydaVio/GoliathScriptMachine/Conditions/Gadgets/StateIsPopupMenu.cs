/*
 * Passes when the STATE meta string is exactly "GETPOPUP". The comparison is case-sensitive, and
 * Not inverts the result.
 */
using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.Gadgets
{	
	public class StateIsPopupMenu : ScriptNode
	{

		public override bool Check()
		{
			bool res = false;

			string state = GetMeta("STATE") as string;

			res = ( state == "GETPOPUP");
						
			if (this.GetValue("Not", "") == "true"){ return !res; }else{ return res; }
		}
	}
}
