/*
 * Following sequence like the running variant, but built in the constructor. It reads
 * "following_distance" straight from entity.config and uses a follow node that resets move type
 * and speed instead of running. It starts beyond the configured distance (default 20) and stops at
 * half of it.
 */
using SydaVio;
using SydaVio.AI.Targeting;
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Main.AI.Moving;
using UnityEngine;


namespace SydaVio.Main.AI.Following
{
	public class AI_FollowingHeroNotRun : BTSequence
	{
		public AI_FollowingHeroNotRun(GameEntity entity):base(entity)
		{
			childNodes = new BTNode[]{
				new BTConditionalNode(entity, Check),
			    new AI_GetHeroTarget(entity),
				new AI_FollowingNotRun(entity, entity.config.GetFloat("following_distance",20)/2),
			};
			SetParentToChilds();
		}
		
		
		private bool Check(BaseEntity entity, BTNode node)
		{
			return RequestInterrupt();
		}
				
		public override bool RequestInterrupt ()
		{
			return Vector3.Distance(GameController.instance.playerEntity.GetCurrentCharacter().transform.position, entity.transform.position) > entity.config.GetFloat("following_distance",20);
		}
	}
}
