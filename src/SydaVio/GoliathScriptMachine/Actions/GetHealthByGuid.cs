/*
 * Script node that writes a loaded object's health, as a whole percentage, into the global context
 * variable named by "variable".
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class GetHealthByGuid: QuestPackNode
    {
        public override void Do()
        {
            string guid = this.GetValueMeta("guid") as string;
            string variable = this.GetValueMeta("variable") as string;
            
            if(GameController.instance.streamController.IsGuidLoaded(guid))
            {
                GameObject targetObject = GameController.instance.streamController.GetObjectByGUID(guid);
                HealthComponent healthComponent = targetObject.GetComponent<HealthComponent>();
                if(healthComponent!=null)
                {
                    if(!string.IsNullOrEmpty(variable))
                    {
                        // GetPercentAmount is scaled by 100 and rounded, so 0.456 is stored as
                        // "46"; nothing is written without a HealthComponent or a variable name.
                        this.parent_machine.globalContext[variable] = Mathf.RoundToInt(healthComponent.GetPercentAmount() * 100).ToString();
                    }
                }
            }
        }
    }
}
