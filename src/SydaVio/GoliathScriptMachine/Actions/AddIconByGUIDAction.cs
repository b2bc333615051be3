/*
 * Script node that resolves a target GUID and registers it with the arrow service, together with
 * an icon path, a radius and a rotate flag. The GUID may be a placeholder that is read from node
 * meta. A GUID the stream controller does not know is swapped for the storage nearest to the
 * player's position.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Services;
using UnityEngine;
using SydaVio.Zentevel.WorldStream;
using SydaVio.Helpers;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class AddIconByGUIDAction: ScriptNode
    {
        public override void Do()
        {
            string targetObjectGuid = this.GetValueMeta("guid") as string;
            string icon = this.GetValueMeta("icon") as string;
            string radius = this.GetValueMeta("radius") as string;
            // Only the exact string "true" turns rotation on; anything else, including null, gives
            // false.
            bool rotate = (this.GetValueMeta("rotate") as string) == "true";

            if(string.IsNullOrEmpty(icon))
            {
                icon = "data/textures/icons/poi/arrow.png";
            }

            // The literal "#GUID" is replaced by the node's own "#GUID" meta entry.
            if(targetObjectGuid == "#GUID")
            {
                targetObjectGuid = this.GetMeta("#GUID") as string;
            }
            
            if(!GameController.instance.streamController.IsGuidExists(targetObjectGuid))
            {
                //search nearest storage
                var closestStorage = GameController.instance.streamController.FindNearestStorage(targetObjectGuid, GameController.instance.playerEntity.transform.position);
                if(closestStorage!=null)
                {
                    targetObjectGuid = closestStorage.GetGUID();                    
                }
            }
            
            // Checked again because the nearest-storage search may have found nothing, in which
            // case no icon is added.
            if(GameController.instance.streamController.IsGuidExists(targetObjectGuid))
            {
                // A missing radius defaults to 50; a non-numeric value makes float.Parse throw.
                float _radius = string.IsNullOrEmpty(radius)?50:float.Parse(radius);

                GameController.Service<ArrowService>().AddGuid(targetObjectGuid, _radius, icon, rotate);
            }
        }
    }
}
