/*
 * Passes when the entity's EnviromentStateComponent is in the state whose name equals the
 * configured state value. A missing entity or component counts as a mismatch, and Not inverts the
 * result.
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Components.Nature;
using GoliathScriptMachine;



namespace SydaVio.GoliathScriptMachine.Conditions.EntityBased
{      
	public class EnvironmentStateIsCondition : ScriptNode
	{

        public override bool Check()
        {
            bool res= false;
            GameEntity entity = GetMeta("Entity") as GameEntity;
            if (entity != null)
            {
                EnviromentStateComponent c = entity.GetComponent<EnviromentStateComponent>();
                if (c != null)
                {
                    string state = this.GetValue("state","");
                    // stateNames is indexed by currentState, so the two must stay in step for this
                    // lookup to stay in range.
                    res = (state == c.stateNames[c.currentState]);
                }
            }

            if (this.GetValue("Not", "") == "true") { return !res; } else { return res; }
        }
    }
}
