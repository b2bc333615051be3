/*
 * Passes when STATE is GADGETACTION and the GADGETACTION meta equals the configured action string
 * exactly. Not inverts the combined result.
 */
using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.Gadgets
{	
	public class StateIsGadgetAction : ScriptNode
	{

		public override bool Check()
		{
			bool res = false;

			string state = GetMeta("STATE") as string;

			res = ( state == "GADGETACTION");
			res = res && (GetMeta("GADGETACTION") as string) == GetValueMeta("action") as string;
			if (this.GetValue("Not", "") == "true"){ return !res; }else{ return res; }
		}
	}
}
