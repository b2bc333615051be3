/*
 * Parses the "count" value as an integer and adds that amount through MoneyService.Increase.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Services.Money;

namespace SydaVio.GoliathScriptMachine.Actions.Money
{
internal class IncreaseMoneyAction : QuestPackNode 
{
	public override void Do()
	{		
		var count = GetValueMeta("count") as string;
		var c = 0;
		// A missing or non-numeric count leaves c at 0, since TryParse writes 0 when it fails.
		int.TryParse(count, out c);
		GameController.Service<MoneyService>().Increase(c);
	}
}
}
