/*
 * Passes when the GameEntity in the node's Entity meta reports itself visible. A missing entity,
 * or one that is not a GameEntity, counts as not visible, and Not inverts the result.
 */
using SydaVio.Core;
using GoliathScriptMachine;

namespace SydaVio.GoliathScriptMachine.Conditions.EntityBased
{
	public class CheckCurrentVisibilityCondition : ScriptNode
	{

        public override bool Check()
        {
            bool executed = false;

            GameEntity parentEntity = GetMeta("Entity") as GameEntity;
            if (parentEntity != null)
            {
                executed = parentEntity.IsVisible();   
            }

            if (this.GetValue("Not", "") == "true") { return !executed; } else { return executed; }
        }
    }
}
