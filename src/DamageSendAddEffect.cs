using SydaVio.DamageSystem;

// Hangs the effect named in `effect` on the damage its carrier deals.
public class DamageSendAddEffect : EntityEffect
{
    public DamageSendAddEffect(string name) : base(name)
    {
        unique = false;
    }

    public override void PassPreSend(Damage damage)
    {
        base.PassPreSend(damage);
        // Only damage of the configured types and subtypes gets the effect hung on it.
        if (Applies(damage))
        {
            damage.AddHangEffectOnce(GetString("effect", ""));
        }
    }
}
