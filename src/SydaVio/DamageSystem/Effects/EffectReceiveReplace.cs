/*
 * Swaps hang effects on incoming damage before it is received. Any listed source effect found on
 * the damage is switched off, and if at least one was, the configured replacement effects are
 * added once. Both lists are read directly from the damageeffects config section named after this
 * effect.
 */
using SydaVio.DamageSystem.Components;

namespace SydaVio.DamageSystem.Effects
{

    public class EffectReceiveReplace : DamageEffect
    {
        string[] sources;
        string replacement;

        public EffectReceiveReplace(string name)
        : base(name)
        {
        }

        public override void Start(DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);
            sources = ConfigDatabase.instance.GetSection("damageeffects", name).GetStringArray("source");
            replacement = ConfigDatabase.instance.GetSection("damageeffects", name).GetString("replacement");
        }

        public override void Stop()
        {
            base.Stop();
        }

        public override bool Update()
        {
            // Returns false without calling base.Update.
            return false;
        }

        public override void PassPreReceive(Damage damage)
        {
            base.PassPreReceive(damage);

            bool isChanged = false;
            foreach(string str in sources){
                if(damage.IsContainHangEffect(str))
                {
                    isChanged = true;
                    damage.ToggleHangEffect(str,false);
                }
            }

            if(isChanged)
            {
                // Replacement is a comma-separated list with empty entries dropped, so "a,,b" adds
                // a and b.
                damage.AddHangEffectsOnce(replacement.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
            }
        }
    }
}
