/*
 * A damage effect with no behaviour of its own beyond the base class.
 */
using UnityEngine;

namespace SydaVio.DamageSystem.Effects
{
    class EffectSimple : DamageEffect
    {
        public EffectSimple(string name)
            : base(name)
        {

        }
    }
}
