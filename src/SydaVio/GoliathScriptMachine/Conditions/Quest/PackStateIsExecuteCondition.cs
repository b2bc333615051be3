using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.Quest
{	
	/// <summary>
	/// Passes when the PACKSTATE meta is exactly "EXECUTE_PACK_BY_PHRASE". The comparison is
	/// case-sensitive, and Not inverts the result.
	/// </summary>
	public class PackStateIsExecuteCondition : ScriptNode
	{

		public override bool Check()
		{
			bool res = false;

			string packState = GetMeta("PACKSTATE") as string;

			res = ( packState == "EXECUTE_PACK_BY_PHRASE" );
						
			if (this.GetValue("Not", "") == "true"){ return !res; }else{ return res; }
		}
	}
}
