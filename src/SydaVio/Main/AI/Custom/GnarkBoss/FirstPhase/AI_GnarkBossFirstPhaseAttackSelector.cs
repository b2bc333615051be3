/*
 * Builds the Gnark boss's first-phase attack choice as a request selector with two children, the
 * first jump sequence and then the first-phase angry ram, both built for the same entity.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.BTrees;
using SydaVio.Main.AI.Custom.GnarkBoss.General;
using SydaVio.Main.AI.Custom.GnarkBoss.ThirdPhase;
using SydaVio.AI.Targeting;
using SydaVio.Extensions;

namespace SydaVio.Main.AI.Custom.GnarkBoss.FirstPhase
{
    public class AI_GnarkBossFirstPhaseAttackSelector : BTRequestSelector 
	{
        public AI_GnarkBossFirstPhaseAttackSelector(GameEntity entity) : base(entity) 
		{
			childNodes = new BTNode[]
			{
                new AI_GnarkBossFirstJumpSequence(entity),
				new AI_FirstPhaseGnarkBossAngryRam(entity)
			};
			SetParentToChilds();
        }

		public override bool CanInterrupt()
		{
			// Reports that this selector may not be interrupted.
			return false;
		}
    }
}
