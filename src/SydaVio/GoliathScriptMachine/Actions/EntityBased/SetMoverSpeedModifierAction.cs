/*
 * Script node that applies the "modifier" speed multiplier to the Mover on the script's entity,
 * registered under the key "gds".
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Components.Character;

namespace SydaVio.GoliathScriptMachine.Actions.EntityBased
{
    class SetMoverSpeedModifierAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
			float speedModifier = 1.0f;
			// TryParse writes 0 on failure, so the default must be restored here. Input such as
			// "abc" therefore gives 1.0 rather than 0.
			if(!float.TryParse(GetValueMeta("modifier") as string, out speedModifier))
				speedModifier = 1.0f;
			
			GameEntity entity = this.GetMeta("Entity") as GameEntity;
			
			if(entity != null)
			{
				Mover mover = entity.GetComponent<Mover>();
				
				if(mover != null)
				{
					mover.AddSpeedAffector("gds", speedModifier);
				}
			}
			else
			{
				Debug.LogError("Entity is not enemy entity!");
			}
        }
    }
}
