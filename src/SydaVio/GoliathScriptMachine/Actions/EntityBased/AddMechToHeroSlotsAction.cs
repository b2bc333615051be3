/*
 * Script node that creates a new player slot for the "mech_entity" type and fits it with the body,
 * hands, head and legs given by the matching values. It can then select the new slot.
 */
using System.Linq;
using UnityEngine;

using SydaVio.Core;
using SydaVio.Components.Character;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    public class AddMechToHeroSlotsAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            if (GameController.instance.playerEntity != null)
            {
				int result = GameController.instance.playerEntity.GetComponent<PlayerManager>().CreateSlot(GetValue("mech_entity", ""), false);
				// Only a positive result is treated as a slot id. Zero or below means no slot was
				// made, and nothing else runs.
				if (result > 0)
				{
					GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(result).GetComponent<MechMakerComponent>().SetBody(GetValue("mech_body", ""));
					GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(result).GetComponent<MechMakerComponent>().SetHands(GetValue("mech_hands", ""));
					GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(result).GetComponent<MechMakerComponent>().SetHead(GetValue("mech_head", ""));
					GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(result).GetComponent<MechMakerComponent>().SetLegs(GetValue("mech_legs", ""));
					// OnReset is sent only after all four parts are set. DontRequireReceiver lets
					// the message pass without error if no component handles it.
					GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(result).gameObject.SendMessage("OnReset", SendMessageOptions.DontRequireReceiver);
					
					// Selection needs the exact string "true"; values such as "True" or "1" leave
					// the current selection unchanged.
					if(GetValue("select_slot", "") == "true")
					{
						GameController.instance.playerEntity.GetComponent<PlayerManager>().Select(result, true);
					}
				}
            }
        }
    }
}
