/*
 * On start, sends the configured message name to the processor's GameObject with the damage block
 * as argument, ignoring a missing receiver, and replaces a negative timeout with 0.1.
 */
using SydaVio.DamageSystem.Components;
using UnityEngine;

namespace SydaVio.DamageSystem.Effects
{
    public class EffectSendMessage : DamageEffect
    {
        public EffectSendMessage(string name) : base(name)
        {
        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);

            effectProcessor.SendMessage(GetString("message", ""), damageBlock, SendMessageOptions.DontRequireReceiver);

            if (timeout < 0)
                timeout = 0.1f;
        }
    }
}
