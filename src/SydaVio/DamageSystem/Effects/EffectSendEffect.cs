/*
 * Adds a configured hang effect to outgoing damage before it is sent. It does this either for
 * every damage or only for damage whose subtype name matches the configured damageType.
 */
namespace SydaVio.DamageSystem.Effects
{
    public class EffectSendEffect : DamageEffect
    {
        string damageType;

        public EffectSendEffect(string name)
            : base(name)
        {
            unique = false;
        }

        public override void Start(Components.DamageEffectProcessor effectProcessor)
        {
            base.Start(effectProcessor);
            // Upper-cased so config text such as fire matches the enum name FIRE; an empty value
            // means no subtype filter.
            damageType = GetString("damageType").ToUpper();
        }

        public override void PassPreSend(Damage damage)
        {
            base.PassPreSend(damage);

            if(string.IsNullOrEmpty(damageType))
            {
                damage.AddHangEffectOnce(GetString("effect"));
            }
            else
            {
                if(damageType == damage.damageSubType.ToString())
                {
                    damage.AddHangEffectOnce(GetString("effect"));
                }
            }
        }
    }
}
