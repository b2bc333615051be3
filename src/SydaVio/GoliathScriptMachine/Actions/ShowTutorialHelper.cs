/*
 * Reads the "key" metadata string and checks whether it is null or empty.
 */
using SydaVio.Profile;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class ShowTutorialHelper : QuestPackNode
    {
        public override void Do()
        {
            string key = GetValueMeta("key") as string;
            if(!string.IsNullOrEmpty(key))
            {
            }
        }
    }
}
