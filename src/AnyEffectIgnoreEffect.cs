using SydaVio.DamageSystem;

// While it lasts, damage its carrier receives brings no hanging effects, but those listed in `except`.
public class AnyEffectIgnoreEffect : EntityEffect
{
    public AnyEffectIgnoreEffect(string name) : base(name)
    {
    }

    public override void PassPreReceive(Damage damage)
    {
        base.PassPreReceive(damage);
        string[] except = GetStringArray("except");
        // Walks a copy, so switching effects off cannot disturb the loop over hangEffects.
        foreach (string effect in damage.hangEffects.ToArray())
        {
            if (System.Array.IndexOf(except, effect) < 0)
            {
                damage.ToggleHangEffect(effect, false);
            }
        }
    }
}
