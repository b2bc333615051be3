/*
 * Passes when PACKSTATE is REQUESTPHRASE and the OWNERID meta equals the configured requireId. A
 * missing or unparsable requireId counts as 0, so it matches owner 0. Not inverts the result.
 */
using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.Quest
{	
	public class PackStateIsRequestPhraseCondition : ScriptNode
	{

		public override bool Check()
		{
			bool res = false;

			string packState = GetMeta("PACKSTATE") as string;

			res = ( packState == "REQUESTPHRASE" );
			if (res) { 
				int ownerId = (int)GetMeta("OWNERID");
				int requireId = 0;
				string requireIdStr = GetValueMeta("requireId") as string;
				if (!string.IsNullOrEmpty(requireIdStr)) {
					int.TryParse(requireIdStr,out requireId);
				}
				if ( requireId != ownerId ) res = false;
			}
			
						
			if (this.GetValue("Not", "") == "true"){ return !res; }else{ return res; }
		}
	}
}
