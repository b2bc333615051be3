/*
 * Holds the boss in a timed stun after an attack: it cross-fades to the "AfterRam" animation,
 * counts down a configured time, then cross-fades to "Idle" and succeeds.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Extensions;
using SydaVio.Core;

namespace SydaVio.Main.AI.Custom.GnarkBoss.General
{
	public class AI_GnarkBossWaitingAfterAttack : BTNode
	{
		private Animator animator;
		private float timer;

		public AI_GnarkBossWaitingAfterAttack(GameEntity entity) : base(entity)
		{
			animator = entity.GetComponent<Animator>();
		}

		public override void Visit()
		{
			switch (status)
			{
				case BTStatus.NODE_READY:
					// The duration comes from config, default 10 seconds, and is set fresh each
					// time the node starts.
					timer = entity.config.GetFloat("gnarkBossMeleeAttackStunTimeout", 10f);
					animator.CrossFadeIfExist("AfterRam", 0f, 0);
					status = BTStatus.NODE_RUNNING;
					break;

				case BTStatus.NODE_RUNNING:
					timer -= Time.deltaTime;
					// The countdown runs only while visited, so a 10 second stun needs visits
					// totalling 10 seconds of frame time.
					if (timer <= 0f)
					{
						animator.CrossFadeIfExist("Idle", 0f, 0);
						status = BTStatus.NODE_SUCCESS;
					}
					break;
			}
		}
	}
}
