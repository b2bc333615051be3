/*
 * Sets the health of every entity in a GameEntity array held in script metadata. The "variable"
 * metadata names that array, and "hp" gives the new health value.
 */
using GoliathScriptMachine;
using SydaVio;
using UnityEngine;
using SydaVio.Components.Character;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class SetHealthToTargetAction : ScriptNode
    {
        public override void Do()
        {
            string targetVariable = this.GetValueMeta("variable") as string;
            if(string.IsNullOrEmpty(targetVariable))
            {
                
            }
            else
            {
                // The named variable must hold a GameEntity[], the form the spawn actions store
                // with SetMeta. Any other value makes the method return without changing anything.
                GameEntity[] entities = this.GetMeta(targetVariable) as GameEntity[];
                if(entities is null)
                {
                    return;
                }

                float hp = 0;
                // When "hp" is missing or cannot be parsed, TryParse leaves hp at 0, so every
                // HealthComponent found is set to zero.
                float.TryParse(GetValue("hp", ""), out hp);
                
                for(int i=0; i<entities.Length; i++)
                {
                    HealthComponent healthComponent = entities[i].GetComponent<HealthComponent>();
                    // Entities without a HealthComponent are skipped.
                    if(healthComponent)
                    {
                        healthComponent.SetNewHealth(hp);
                    }
                }
                
            }
        }
    }
}
