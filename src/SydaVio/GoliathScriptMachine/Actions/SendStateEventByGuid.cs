/*
 * Script node that passes its "message" value as a state event to the EnviromentStateComponent of
 * the loaded object named by "guid".
 */
using SydaVio.Components.Nature;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class SendStateEventByGuid : QuestPackNode
    {
        public override void Do()
        {
            string guid = this.GetValueMeta("guid") as string;
            string message = this.GetValueMeta("message") as string;
            
            if(GameController.instance.streamController.IsGuidLoaded(guid))
            {
                var gameObject = GameController.instance.streamController.GetObjectByGUID(guid);
                EnviromentStateComponent envStateComponent = gameObject.GetComponent<EnviromentStateComponent>();
                // Objects without that component are ignored, and so are GUIDs that are not
                // loaded.
                if(envStateComponent!=null)
                {
                    envStateComponent.OnStateEvent(message);
                }
            }
        }
    }
}
