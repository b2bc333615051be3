using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.Quest
{	
	/// <summary>
	/// Passes on a RUNEVENT pack state whose PACKEVENT is QUEST_COMPLETED and whose PACKEVENTDATA
	/// equals the configured tag. All three must match, and Not inverts the result.
	/// </summary>
	public class PackStateIsQuestCompleted : ScriptNode
	{

		public override bool Check()
		{
			bool res = false;

			string packState = GetMeta("PACKSTATE") as string;

			res = ( packState == "RUNEVENT" && (GetMeta("PACKEVENT") as string) == "QUEST_COMPLETED");
            res = (res && (GetMeta("PACKEVENTDATA") as string) == GetValueMeta("tag") as string);
			if (this.GetValue("Not", "") == "true"){ return !res; }else{ return res; }
		}
	}
}
