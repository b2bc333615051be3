/*
 * Script node that adds the effect named by its "effect" value, defaulting to an empty string, to
 * the DamageEffectProcessor of the entity in its "TARGET" meta.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    public class SetTargetEffectToTargetAction : global::GoliathScriptMachine.ScriptNode
    {
        public override void Do()
        {
            
            var currentEntity = GetMeta("TARGET") as GameEntity;
            // With no target entity or no processor, the node does nothing.
            if(currentEntity != null)
            {
                DamageEffectProcessor processor = currentEntity.GetComponent<DamageEffectProcessor>();
                if(processor !=null)
                {
                    var effect = GetValue("effect", "");
                    processor.AddEffect(effect);
                }
            }
        }
    }
}
