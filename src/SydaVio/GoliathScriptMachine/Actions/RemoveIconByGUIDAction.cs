/*
 * Script node that removes the icon for a GUID from the arrow service, undoing what the add-icon
 * action registers.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class RemoveIconByGUIDAction: ScriptNode
    {
        public override void Do()
        {
            string icon;
            string targetObjectGuid;
            
            icon = this.GetValueMeta("icon") as string;
            targetObjectGuid = this.GetValueMeta("guid") as string;
            
            // The literal "#GUID" is swapped for the node's own "#GUID" meta entry, the same way
            // icons are added.
            if(targetObjectGuid == "#GUID")
            {
                targetObjectGuid = this.GetMeta("#GUID") as string;
            }
            
            GameController.Service<ArrowService>().Remove(targetObjectGuid, icon);
        }
    }
}
