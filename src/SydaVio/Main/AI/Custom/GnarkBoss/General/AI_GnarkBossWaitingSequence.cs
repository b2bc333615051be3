/*
 * Sends the boss into its after-attack stun only after a "gnarkBossWaitingReload" cooldown
 * (default 10) and once it has missed enough times, with the miss check consuming the count when
 * it passes.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.AI.Timeout;
using SydaVio.AI.Targeting;
using SydaVio.AI.Moving;
using SydaVio.Entities.Enemies;

namespace SydaVio.Main.AI.Custom.GnarkBoss.General
{
	public class AI_GnarkBossWaitingSequence : BTSequence 
	{
		public AI_GnarkBossWaitingSequence(GameEntity entity) : base(entity) 
		{
			childNodes = new BTNode[] 
			{
				new AI_Reload(entity, entity.config.GetFloat("gnarkBossWaitingReload", 10f)),
                new BTConditionalNode(entity, Condition),
				new AI_GnarkBossWaitingAfterAttack(entity)
			};
			SetParentToChilds();
		}

		private bool Condition(GameEntity entity, BTNode node)
		{			
			if (entity as GnarkBossEntity != null)
			{
				GnarkBossEntity iglocinEntity = entity as GnarkBossEntity;
				// With the default threshold of 2, a missCount of 2 passes and is reset to 0, so
				// the next stun needs fresh misses. A count of 1 fails and is left unchanged, and
				// an entity that is not a GnarkBossEntity always fails.
				if (iglocinEntity.missCount >= entity.config.GetFloat("GnarkBossMissCount", 2f))
				{
					iglocinEntity.missCount = 0;
					return true;
				}
				return false;
			}
			return false;
		}	

		public override bool CanInterrupt()
		{
			return false;
		}
	}
}
