/*
 * Offers three first-phase melee behaviours in listed order: waiting, the fast combo with the
 * GnarkBossCombo weapon, and the slow attack with firstPhaseWeapon. CanInterrupt always returns
 * false.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Main.AI.Custom.GnarkBoss.General;
using SydaVio.Main.AI.Custom.GnarkBoss.ThirdPhase;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossFirstPhaseMeleeAttack : BTSelector
    {
        public AI_GnarkBossFirstPhaseMeleeAttack(GameEntity entity)
            : base(entity, null, false)
        {
            childNodes = new BTNode[]
            {
                new AI_GnarkBossWaitingSequence(entity),
                new AI_GnarkBossFastAttackSequnce(entity, "GnarkBossCombo"),
                new AI_GnarkBossSlowAttackSequnce(entity, "firstPhaseWeapon")
            };

            SetParentToChilds();
        }

        public override bool CanInterrupt()
        {
            return false;
        }
    }
}
