/*
 * Marks each name in the comma-separated "effect" setting as ignored on the damage during the send
 * pass, so the target's receive passes skip those effects. "shield,,armor" marks shield and armor.
 */
using System;

namespace SydaVio.DamageSystem.InstantEffects
{
    /// <summary>
    /// Следующие эффекты будут проигнорированы, работает только после обработки компонента
    /// </summary>
    public class InstantIgnoreTargetEffects : InstantDamageEffect
    {
        public InstantIgnoreTargetEffects(string name) : base(name)
        {
        }

        public override void PassSend(Damage damage)
        {
            string[] index = GetString("effect", "").Split(new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string s in index)
            {
                damage.SetIgnoreTargetEffect(s);
            }
        }
    }
}
