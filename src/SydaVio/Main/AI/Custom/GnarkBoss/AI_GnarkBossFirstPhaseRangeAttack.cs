/*
 * Groups the two first-phase range behaviours under a request selector: a jump sequence, then an
 * angry ram. It adds no conditions or overrides of its own, so the choice rests on those children.
 */
using UnityEngine;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Main.AI.Custom.GnarkBoss.General;
using SydaVio.Main.AI.Custom.GnarkBoss.FirstPhase;
using SydaVio.Components.Weapons;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.AI.Custom.GnarkBoss.ThirdPhase;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossFirstPhaseRangeAttack : BTRequestSelector
    {
        public AI_GnarkBossFirstPhaseRangeAttack(GameEntity entity)
            : base(entity)
        {
            childNodes = new BTNode[]
            {
                new AI_GnarkBossFirstJumpSequence(entity),
                new AI_FirstPhaseGnarkBossAngryRam(entity)
            };

            SetParentToChilds();
        }
    }
}
