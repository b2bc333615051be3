/*
 * Adds or removes the "player_immunable" effect on the node's "Entity" through its
 * DamageEffectProcessor, depending on the "enable" metadata.
 */
using GoliathScriptMachine;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Enemies;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
	class AddPlayerImmunableAction : ScriptNode
	{
		public override void Do()
		{
			GameEntity enemyEntity = GetMeta("Entity") as GameEntity;
			// Any value other than the exact string "true", including a missing one, means the
			// effect is removed.
			bool enable = GetValueMeta("enable") as string == "true";
			if(enemyEntity != null)
			{
				DamageEffectProcessor damageEffectProcessor = enemyEntity.GetComponent<DamageEffectProcessor>();
				// An entity without a DamageEffectProcessor is skipped without logging.
				if(damageEffectProcessor != null)
				{
					if (enable)
					{
						damageEffectProcessor.AddEffect("player_immunable");
					}
                    else
                    {
						damageEffectProcessor.RemoveEffect("player_immunable");
					}
				}
			}
			else
			{
				UnityEngine.Debug.LogError("Entity is not enemy entity!");
			}
		}
	}
}
