/*
 * Script node that sends the Unity message named by "message" to the loaded object named by
 * "guid".
 */
using GoliathScriptMachine;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class SendMessageByGuid: QuestPackNode
    {
        public override void Do()
        {
            string guid = this.GetValueMeta("guid") as string;
            string message = this.GetValueMeta("message") as string;
            
            if(GameController.instance.streamController.IsGuidLoaded(guid))
            {
                var gameObject = GameController.instance.streamController.GetObjectByGUID(guid);
                // Sent with default options, which require a receiver and report an error when
                // none exists.
                gameObject.SendMessage(message);
            }
        }
    }
}
