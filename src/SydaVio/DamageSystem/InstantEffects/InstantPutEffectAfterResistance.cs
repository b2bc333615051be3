/*
 * During the receive pass, after the base handling, force-enables each effect named in the
 * comma-separated "effect" setting. Blank entries are dropped, and an unset setting adds none.
 */
using System;

namespace SydaVio.DamageSystem.InstantEffects
{
    public class InstantPutEffectAfterResistance : InstantDamageEffect
    {
        public InstantPutEffectAfterResistance(string name) : base(name)
        {
        }

        public override void PassReceive(Damage damage)
        {
            base.PassReceive(damage);


            string[] effects = GetString("effect", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < effects.Length; i++)
            {
                damage.AddForceEnabled(effects[i]);
            }
        }
    }
}
