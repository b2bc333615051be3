using SydaVio.Components.Character;
using UnityEngine;

// Changes its carrier's health by `value` (plus `percent` of the maximum) every `interval` seconds (default 1):
// heals when positive, hurts when negative.
public class SetHpPerSecond : EntityEffect
{
    private float wait;

    public SetHpPerSecond(string name) : base(name)
    {
    }

    public override bool Update()
    {
        wait -= Time.deltaTime;
        HealthComponent health = Carrier.GetComponent<HealthComponent>();
        // Without a HealthComponent, nothing changes while wait keeps counting down.
        if (wait <= 0f && health != null)
        {
            wait += GetFloat("interval", 1f);
            // For example, value 5 and percent 10 with a maximum of 200 give 25 per tick. A total
            // of 0 does nothing.
            float value = GetFloatSelf("value", 0f) + GetFloatSelf("percent", 0f) / 100f * health.MaxAmount;
            if (value > 0f)
            {
                health.Increase(value);
            }
            else if (value < 0f)
            {
                health.Decrease(-value);
            }
        }
        return base.Update();
    }
}
