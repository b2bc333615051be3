using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using UnityEngine;

// Deals its carrier `damage` of `damageType` (a spell) every `interval` seconds (default 1) while it lasts,
// on behalf of whoever hung the effect (else the carrier itself).
public class SendDamgeDataPerSecond : EntityEffect
{
    private float wait;

    public SendDamgeDataPerSecond(string name) : base(name)
    {
    }

    public override bool Update()
    {
        // wait starts at 0, so the first damage lands on the first Update.
        wait -= Time.deltaTime;
        if (wait <= 0f)
        {
            // Adding keeps the leftover time, so a frame that leaves wait at -0.1 makes the next
            // hit come 0.9 s later with interval 1. At most one hit is dealt per frame.
            wait += GetFloat("interval", 1f);
            DamageBlock block = new DamageBlock();
            block.isEffectDamage = true;
            block.sourceEntity = damageBlock != null && damageBlock.GetSourceEntity() != null ? damageBlock.GetSourceEntity() : Carrier;
            block.targetEntity = Carrier;
            block.AddDamage(Damage.Create(GetString("damageType", "physics"), Damage.eDamageSubType.SPELL, GetFloat("damage", 0f)));
            DamageProcessor processor = Carrier.GetComponent<DamageProcessor>();
            if (processor != null)
            {
                // A carrier without a DamageProcessor takes no damage, but the timer still
                // advances.
                processor.ReceiveDamage(block);
            }
        }
        return base.Update();
    }
}
