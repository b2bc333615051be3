/*
 * The boss's second-phase choice among waiting, a jump, a fast combo and a slow attack, listed in
 * that order. It reports that it cannot be interrupted.
 */
using SydaVio.BTrees;
using SydaVio.Main.AI.Custom.GnarkBoss.General;
using SydaVio.Main.AI.Custom.GnarkBoss.ThirdPhase;

namespace SydaVio.Main.AI.Custom.GnarkBoss.SecondPhase
{
    public class AI_GnarkBossSecondPhaseSelector : BTRequestSelector
    {
        public AI_GnarkBossSecondPhaseSelector(GameEntity entity) : base(entity)
        {
            // The fast attack gets a weapon name already looked up here. The slow attack gets only
            // the config key and looks the name up itself.
            childNodes = new BTNode[]
            {
                new AI_GnarkBossWaitingSequence(entity),
                new AI_GnarkBossSecondJumpSequence(entity),
                new AI_GnarkBossFastAttackSequnce(entity, entity.config.GetString("secondPhaseComboWeapon", "GnarkBossCombo")),
                new AI_GnarkBossSlowAttackSequnce(entity, "secondPhaseWeapon")
            };

            SetParentToChilds();
        }

        public override bool CanInterrupt()
        {
            return false;
        }
    }
}
