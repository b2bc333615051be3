/*
 * Registers the pet with the given GUID for teleporting when "flag" is exactly "true". Any other
 * value, including a missing one, deregisters it.
 */
using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class TogglePetAction : QuestPackNode
    {
        public override void Do()
        {
            string petGuid = GetValueMeta("guid") as string;
            bool create = GetValueMeta("flag") as string == "true";

            if (create)
            {
				GameController.Service<PetTeleportingService>().RegisterPet(petGuid);
			}
            else
            {
                GameController.Service<PetTeleportingService>().DeregisterPet(petGuid);
            }
        }
    }
}
