/*
 * Makes the entity run away when its health fraction has fallen by more than healthPercentRunOff,
 * 0.1 by default, since the last recorded value. On success the conditional updates that record,
 * then the sequence takes an enemy target and runs AI_RunawayByHP.
 */
using System.Xml;
using SydaVio.AI.Moving;
using SydaVio.AI.Targeting;
using SydaVio.BTrees;
using SydaVio.Components.Character;

namespace SydaVio.AI.Fight
{
    public class AI_Retreat : BTSequence
    {
        private HealthComponent healthComponent;
        private float oldPercentAmount;

        public AI_Retreat(GameEntity entity) : base(entity)
        {
            healthComponent = entity.GetComponent<HealthComponent>();
            // The baseline starts at the health percent measured at construction.
            oldPercentAmount = healthComponent.GetPercentAmount();
        }

        public override void SetXML(XmlNode mnode)
        {
            base.SetXML(mnode);

            childNodes = new BTNode[]
            {
                new BTConditionalNode(entity, (GameEntity gameEntity, BTNode node)=>
                {
                    // From 0.9 down to 0.75 is a drop of 0.15 > 0.1, so it passes and the baseline
                    // becomes 0.75. The next retreat then needs health below 0.65, and healing
                    // never raises the baseline.
                    bool check = oldPercentAmount - healthComponent.GetPercentAmount() > GetConfigFloat("healthPercentRunOff", 0.1f);
                    bool returnValue = entity.IsHaveTarget() & check;
                    if (returnValue) oldPercentAmount = healthComponent.GetPercentAmount();
                    return returnValue;
                }),
            	new AI_GetEnemyTarget(entity),
            	new AI_RunawayByHP(entity),
            };
            SetParentToChilds();
        }

        public override bool RequestInterrupt()
        {
            bool check = oldPercentAmount - healthComponent.GetPercentAmount() > GetConfigFloat("healthPercentRunOff", 0.1f);
            // Same test as the conditional, but the baseline is left unchanged here.
            return entity.IsHaveTarget() & check;
        }

        public override void Stop()
        {
            base.Stop();
            storage["target"] = null;
        }
    }
}
