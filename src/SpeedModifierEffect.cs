using SydaVio.Components.Character;
using SydaVio.DamageSystem.Components;

// Changes the speed of the entity it was made for (else its carrier) by `value` percent while it lasts.
public class SpeedModifierEffect : EntityEffect
{
    private readonly GameEntity target;
    private Mover mover;

    public SpeedModifierEffect(string name, GameEntity target) : base(name)
    {
        this.target = target;
        unique = false;
    }

    public override void Start(DamageEffectProcessor effectProcessor)
    {
        base.Start(effectProcessor);
        // The mover is looked up once, at start.
        mover = (target != null ? target : Carrier).GetComponent<Mover>();
        if (mover != null)
        {
            // Value 20 gives a factor of 1.2, and -50 gives 0.5. The affector is keyed by the
            // effect name, which Stop uses to remove it.
            mover.AddSpeedAffector(name, 1f + GetFloat("value", 0f) / 100f);
        }
    }

    public override void Stop()
    {
        base.Stop();
        if (mover != null)
        {
            mover.RemoveSpeedAffector(name);
        }
    }
}
