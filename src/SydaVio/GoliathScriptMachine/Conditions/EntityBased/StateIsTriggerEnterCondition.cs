/*
 * Passes on a TRIGGERENTER state when the TARGET entity has type Player, or for any target when
 * All is "true". Not inverts that result, but any other state returns false before Not applies.
 */
using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.EntityBased
{	
	public class StateIsTriggerEnterCondition : ScriptNode
	{

		public override bool Check()
		{
			bool res = false;

			string state = GetMeta("STATE") as string;

			if (state != "TRIGGERENTER") return false;

			GameEntity enter = GetMeta("TARGET") as GameEntity;
			bool all = (GetMeta("All") as string) == "true";

			if (!all)
			{
				res = enter.CheckType("Player");
			}
			else
			{
				res = true;
			}
			if (this.GetValue("Not", "") == "true"){ return !res; }else{ return res; }
		}
	}
}
