/*
 * Chooses between the range attack sequence and the melee attack, with range listed first.
 * CanInterrupt always returns false.
 */
using SydaVio.BTrees;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossFirstPhaseSelector : BTRequestSelector
    {
        public AI_GnarkBossFirstPhaseSelector(GameEntity entity)
            : base(entity)
        {
            childNodes = new BTNode[]
            {
                new AI_GnarkBossFirstPhaseRangeAttackSequence(entity),
                new AI_GnarkBossFirstPhaseMeleeAttack(entity)
            };

            SetParentToChilds();
        }

        public override bool CanInterrupt()
        {
            return false;
        }
    }
}
