using SydaVio.DamageSystem;

// Makes the damage its carrier deals `value` percent stronger (weaker when negative).
public class DamageSendedEffect : EntityEffect
{
    public DamageSendedEffect(string name) : base(name)
    {
    }

    public override void PassSend(Damage damage)
    {
        base.PassSend(damage);
        if (Applies(damage))
        {
            // Value 25 gives 1.25 times the damage, -50 gives half, -100 none.
            damage.damageValue *= 1f + GetFloat("value", 0f) / 100f;
        }
    }
}
