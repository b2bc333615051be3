/*
 * Script node that parses "count" as an integer and adds that much experience to the player.
 */
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class AddPlayerExp : QuestPackNode
    {
        public override void Do()
        {
            int count = int.Parse(this.GetValueMeta("count") as string);
            // Zero or negative counts are ignored.
            if(count>0)
            {
                GameController.instance.playerEntity.levelManager.IncreaseExpirience(count);
            }
        }
    }
}
