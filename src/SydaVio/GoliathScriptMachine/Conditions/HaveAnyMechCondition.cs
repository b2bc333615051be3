/*
 * Reads the active slots of the player's PlayerManager and inverts the result when "Not" is
 * "true".
 */
using GoliathScriptMachine;
using SydaVio.Core;

namespace SydaVio.GoliathScriptMachine.Conditions
{
    internal class HaveAnyMechCondition : ScriptNode
    {
        public override bool Check()
        {
            // The threshold is more than one, so a single active slot counts as not having any.
            bool isHave = GameController.instance.playerEntity.GetComponent<SydaVio.Components.Character.PlayerManager>().GetActiveSlots(true).Length > 1;
            
            if (GetValue("Not", "") == "true")
            {
                return !isHave;
            }
            else
            {
                return isHave;
            }
        }
    }
}
