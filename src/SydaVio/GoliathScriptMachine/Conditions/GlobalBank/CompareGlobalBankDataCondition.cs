/*
 * Passes when the GlobalStorageService value for the configured id equals the configured data
 * string. When addguid is "true" and an entity is present, the id is prefixed with that entity's
 * GUID, which gives each entity its own key. Not inverts the result.
 */
using SydaVio.Core;
using SydaVio.Services;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.GlobalBank
{
    public class CompareGlobalBankDataCondition : ScriptNode
    {
        public override bool Check()
        {
            bool executed = false;            
            string id=(this.GetValueMeta("id") as string);
            string test=(this.GetValueMeta("data") as string);
            bool addguid = ((this.GetValueMeta("addguid") as string)=="true");

            GameEntity parentEntity = this.GetMeta("Entity") as GameEntity;

            if (parentEntity != null && addguid)
            {
                id = parentEntity.GUID + id;
            }

            executed = (GameController.Service<GlobalStorageService>().GetKey(id) as string) == test;

            if (this.GetValue("Not", "") == "true") { return !executed; } else { return executed; }
        }
    }
}
