/*
 * Doubles a damage's value during the send pass, so 40 becomes 80.
 */
namespace SydaVio.DamageSystem.InstantEffects
{
    public class InstantCriticalEffect : InstantDamageEffect
    {
        public InstantCriticalEffect(string name) : base(name)
        {
        }

        public override void PassSend(Damage damage)
        {
            damage.damageValue *= 2f;
        }
    }
}
