/*
 * Passes when any mech in the player's active slots has a name that contains any configured name
 * substring, ignoring case. It throws when no name list is given, and it has no Not handling.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities.Player;
using System;
using System.Linq;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions
{
    class HaveMechCondition : ScriptNode
    {
        public override bool Check()
        {
            object[] data = GetArrayValueMeta("name");
            if (data == null) throw new Exception("Substrings is null!");
            CharacterEntity[] mechs = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetActiveSlots(false);

            // The nested loops return true at the first mech whose name contains any substring.
            for (int i = 0; i < mechs.Length; i++)
            {
                foreach (object substring in data)
                {
                    if (mechs[i].name.ToLower().Contains((substring  as string).ToLower()))
                    {
                        return true;    
                    }
                }
            }
            
            return false;
        }
    }
}
