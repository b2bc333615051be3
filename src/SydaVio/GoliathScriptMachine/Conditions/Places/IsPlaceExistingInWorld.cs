/*
 * Passes when WorldPlaceManager reports that a place with the configured name exists in the world.
 * Not inverts the result.
 */
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Conditions.Places
{   
    public class IsPlaceExistingInWorld : QuestPackNode
    {
        public override bool Check()
        {
            bool result = false;
            string value = GetValueMeta("name") as string;
            result = (GameController.Service<Services.WorldPlaceManager>().isPlaceExists(value));
            if (GetValue("Not", "") == "true") { return !result; } else { return result; }
        }
    }
}
