/*
 * On each received damage, a new block is built with the carrier as its source and sent through
 * the carrier's DamageProcessor at the attacker.
 */
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;

// Returns `value` percent of the damage its carrier takes to the attacker (as damage no effect passes on).
public class ReturnAtDamageEffect : EntityEffect
{
    public ReturnAtDamageEffect(string name) : base(name)
    {
    }

    public override void PassReceive(Damage damage)
    {
        base.PassReceive(damage);
        GameEntity attacker = damage.parentBlock != null ? damage.parentBlock.GetSourceEntity() : null;
        DamageProcessor processor = Carrier.GetComponent<DamageProcessor>();
        // Nothing is returned when there is no attacker, on self-inflicted damage, without a
        // processor, or for damage this effect does not apply to.
        if (attacker == null || attacker == Carrier || processor == null || !Applies(damage))
        {
            return;
        }
        DamageBlock block = new DamageBlock();
        block.sourceEntity = Carrier;
        // The amount is GetResistanceDamage times value percent, e.g. 40 at value 25 returns 10.
        // SetIgnorePasses stops effects from acting on the returned damage.
        block.AddDamage(Damage.Create(damage.damageType, damage.damageSubType, damage.GetResistanceDamage() * GetFloat("value", 0f) / 100f).SetIgnorePasses(true));
        processor.SendDamage(attacker, block, null);
    }
}
