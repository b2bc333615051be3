/*
 * Script node that posts the audio event named by its "sound" value through AudioHelper.
 */
namespace SydaVio.GoliathScriptMachine.Actions
{
    class ActionPostSound : QuestPackNode
    {
        public override void Do()
        {
            var sound = this.GetValueMeta("sound") as string;
            AudioHelper.PostEvent(sound);
        }
    }
}
