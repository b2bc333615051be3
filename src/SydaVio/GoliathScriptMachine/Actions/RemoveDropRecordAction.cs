/*
 * Removes the drop record whose id comes from the "id" metadata. This is the same id that
 * AddDropRecordAction registers.
 */
using GoliathScriptMachine;
using SydaVio.Main.Services;
using SydaVio.Profile;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class RemoveDropRecordAction : ScriptNode
	{
		public override void Do()
		{
			string id = GetValueMeta("id") as string;

			Core.GameController.Service<DropVariableService>().RemoveRecord(id);
		}
	}
}
