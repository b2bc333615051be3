/*
 * Script node that sends its "message" value as an event to the GDSControlScript on the loaded
 * entity named by "guid".
 */
using SydaVio.Components.GDS;
using SydaVio.Core;
using SydaVio.Extensions;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class RaiseGDSEventByGuid: QuestPackNode
    {
        public override void Do()
        {
            string guid = this.GetValueMeta("guid") as string;
            string message = this.GetValueMeta("message") as string;
            
            if(GameController.instance.streamController.IsGuidLoaded(guid))
            {
                var entity = GameController.instance.streamController.GetObjectByGUID(guid).GetGameEntity();
                var gdsControlScript =  entity.GetComponent<GDSControlScript>();
                // Entities without that script get no event, and neither do GUIDs that are not
                // loaded.
                if(gdsControlScript!=null)
                {
                    gdsControlScript.SendEvent(message);
                }
            }
        }
    }
}
