using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.Quest
{	
	/// <summary>
	/// Passes when the PACKSTATE meta string is exactly "RUNFINISH". The comparison is
	/// case-sensitive, and Not inverts the result.
	/// </summary>
	public class PackStateIsFinished : ScriptNode
	{

		public override bool Check()
		{
			bool res = false;

			string packState = GetMeta("PACKSTATE") as string;

			res = ( packState == "RUNFINISH" );

			if (this.GetValue("Not", "") == "true"){ return !res; }else{ return res; }
		}
	}
}
