using SydaVio.DamageSystem.Components;
using UnityEngine;

// Hands the damage that hung it to its carrier as the message `message` (a SendMessage with the DamageData);
// without a timeout of its own it ends right after.
public class DamageDataMessageEffect : EntityEffect
{
    private readonly DamageData damageData;

    public DamageDataMessageEffect(string name, ref DamageData damageData) : base(name)
    {
        this.damageData = damageData;
    }

    public override void Start(DamageEffectProcessor effectProcessor)
    {
        base.Start(effectProcessor);
        effectProcessor.SendMessage(GetString("message", ""), damageData, SendMessageOptions.DontRequireReceiver);
        // A negative timeout means the section gave none; a tenth of a second ends the effect just
        // after the message.
        if (timeout < 0f)
        {
            timeout = 0.1f;
        }
    }
}
