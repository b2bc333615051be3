/*
 * Stores the "data" string in GlobalStorageService under the "id" key, optionally prefixed with
 * the current entity's GUID.
 */
using GoliathScriptMachine;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Actions.GlobalBank
{
internal class SetGlobalBankDataAction : ScriptNode
{
	public override void Do()
	{		
		var id = GetValueMeta("id") as string;
        var data = GetValueMeta("data") as string;
        // Only the exact text "true" turns on the prefix, and it also needs an Entity in meta. For
        // example, GUID "g1" with id "_x" stores under "g1_x".
        var addguid = (GetValueMeta("addguid") as string) == "true";
        var currentEntity = GetMeta("Entity") as GameEntity;
        if (currentEntity != null && addguid)
        {
            id = currentEntity.GUID + id;
        }
		GameController.Service<SydaVio.Services.GlobalStorageService>().SetKey(id, data);
	}
}
}
