using SydaVio.DamageSystem;

// Adds `resistance` (percent; the carrier's config may override it as <effect>_resistance) to the damage its
// carrier receives.
public class ResistanceEffect : EntityEffect
{
    public ResistanceEffect(string name) : base(name)
    {
    }

    public override void PassPreReceive(Damage damage)
    {
        base.PassPreReceive(damage);
        if (Applies(damage))
        {
            // Added, so several resistance effects stack. Only damage that Applies accepts is
            // affected.
            damage.resistance += GetFloatSelf("resistance", 0f);
        }
    }
}
