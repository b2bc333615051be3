/*
 * A damage effect with no behaviour of its own; everything comes from DamageEffect under its
 * configured name.
 */
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using SydaVio.Main.Components;
using UnityEngine;

namespace SydaVio.DamageSystem.Effects.Custom
{
    public class WetEffect : DamageEffect
    {
        public WetEffect(string name)
            : base(name)
        {
        }
    }
}
