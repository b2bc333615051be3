/*
 * Passes when the upper-cased health state of the entity's HealthComponent contains any of the
 * configured state names. The match ignores case, and Not inverts the result.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.EntityBased
{
	public class CheckHealthStateConditionNode : ScriptNode
	{

        public override bool Check()
        {
                bool executed = false;

                IEnumerable<string> states = this.GetArrayValueMeta("states").Select(x => x as string);
				                
                BaseEntity parentEntity = GetMeta("Entity") as GameEntity;
				string current=parentEntity.GetComponent<HealthComponent>().GetState().ToString().ToUpper();

                // Matching is by substring, so a configured "DEAD" also matches any state name
                // that contains DEAD. The loop stops at the first match.
                foreach ( string state in states )
                {
                    if (current.IndexOf(state.ToUpper()) > -1)
                    {
                        executed = true;
                        break;
                    }
                }

            if (this.GetValue("Not", "") == "true") { return !executed; } else { return executed; }
        }
    }
}
