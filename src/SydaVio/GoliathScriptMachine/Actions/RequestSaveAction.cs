/*
 * Script node that sets the autosave service's forceRequestSave flag to true.
 */
using SydaVio.Core;
using SydaVio.Services;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class RequestSaveAction: QuestPackNode
    {
        public override void Do()
        {
            GameController.Service<AutoSaveService>().forceRequestSave = true;    
        }
    }
}
