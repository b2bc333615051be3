/*
 * Passes when the reputation with the "fraction" value is at least the integer "reputation" value;
 * e.g. 50 against "50" passes, 49 fails, and "Not" inverts the result.
 */
using GoliathScriptMachine;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Conditions
{
	internal class ReputationGequal : QuestPackNode
	{
		public override bool Check()
		{
			bool isGequal = false;
			var fraction = GetValueMeta("fraction") as string;
			var targetReputation = int.Parse(GetValueMeta("reputation") as string);

			isGequal = GameController.Service<SydaVio.Main.Services.ReputationService>().GetReputation(fraction) >= targetReputation;

			if (GetValue("Not", "") == "true")
			{
				return !isGequal;
			}
			else
			{
				return isGequal;
			}
		}
	}
}
