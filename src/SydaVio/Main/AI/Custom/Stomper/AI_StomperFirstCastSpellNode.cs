/*
 * Stomper attack node that fires three bombs. When ready, it takes the priority enemy, or else the
 * stored target, and may turn toward it. It fails if the target cannot be attacked; otherwise it
 * turns off animated rotation and starts the current weapon's attack. While running, it may keep
 * facing the target and succeeds once a punch-tagged animation state has begun and ended. The
 * "punch" event fires three hits at the stored target: index 0, one ahead of the target and one at
 * a random angle around its facing.
 */
namespace SydaVio.Main.AI.Custom.Stomper
{
	using SydaVio.BTrees;
	using SydaVio.Components.Character;
	using SydaVio.Components.Weapons;
	using SydaVio.Helpers;
	using UnityEngine;

	public class AI_StomperFirstCastSpellNode : BTNode
	{
		private Mover mover;
		private Animator animator;
		private WeaponManager weaponManager;
		private bool isAnimationStarted;
		private bool lookAtTargetBeforePunch;
		private bool lookBeforeStop;
		private Transform targetTransform;
		public AI_StomperFirstCastSpellNode(GameEntity entity) : base(entity, null)
		{
			this.mover = entity.GetComponent<Mover>();
			this.animator = entity.GetComponent<Animator>();
			this.weaponManager = entity.GetComponent<WeaponManager>();
		}

		public override void Visit()
		{
			if (this.status == BTStatus.NODE_READY)
			{
				this.status = BTStatus.NODE_RUNNING;
				this.isAnimationStarted = false;

				GameEntity target = (this.entity.GetPriorityEnemy() ?? this.parent.storage["target"]) as GameEntity;

				if (this.weaponManager.GetCurrent().config.GetBool("lookBeforeAttack", false))
				{
					if (target != null)
					{
						this.mover.SetRotateTarget(target.transform);
					}
				}

				if (!InteractionHelper.IsAttackable(target, this.entity))
				{
					this.status = BTStatus.NODE_FAILURE;
					return;
				}

				this.lookAtTargetBeforePunch = this.weaponManager.GetCurrent().config.GetBool("lookBeforePunch", false);
				this.lookBeforeStop = this.weaponManager.GetCurrent().config.GetBool("lookBeforeStop", false);
				// Animated rotation stays off for the whole attack. It is restored from the entity
				// config on success and in Stop.
				this.mover.rotateAnimated = false;

				this.targetTransform = target.transform;

				if (this.status != BTStatus.NODE_FAILURE)
				{
					this.weaponManager.GetCurrent().Attack(-1);
				}
			}
			else if (this.status == BTStatus.NODE_RUNNING)
			{
				// Turning toward the target continues each frame until both flags are cleared:
				// "punch" clears the first and "stoplook" the second.
				if (this.lookAtTargetBeforePunch || this.lookBeforeStop)
				{
					this.mover.SetRotateTarget(this.targetTransform);
				}

				if (!this.isAnimationStarted)
				{
					this.isAnimationStarted = this.animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
				}

				if (this.isAnimationStarted && !this.animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
				{
					this.mover.rotateAnimated = this.entity.config.GetBool("rotateAnimated", false);
					this.status = BTStatus.NODE_SUCCESS;
				}
			}
		}

		public override void OnEvent(object evdata)
		{
			string message = ((string)evdata);

			if (message == "stoplook")
			{
				this.lookBeforeStop = false;
			}

			if (message == "punch")
			{
				this.lookAtTargetBeforePunch = false;
				GameEntity target = this.parent.storage["target"] as GameEntity;

				if (target != null)
				{
					// Bomb placement uses a forward distance and a random distance, each between
					// its config minimum and maximum, with 5 as the default.
					float forwardDistance = Random.Range(this.weaponManager.GetCurrent().config.GetFloat("forwardBombMinDistance", 5f), this.weaponManager.GetCurrent().config.GetFloat("forwardBombMaxDistance", 5f));
					float randomDistance = Random.Range(this.weaponManager.GetCurrent().config.GetFloat("randomBombMinDistance", 5f), this.weaponManager.GetCurrent().config.GetFloat("randomBombMaxDistance", 5f));
					float randomAngle = Random.Range(-this.weaponManager.GetCurrent().config.GetFloat("randomBombAngle", 25), this.weaponManager.GetCurrent().config.GetFloat("randomBombAngle", 25));
					Vector3 posForward = target.cachedTransform.position + target.cachedTransform.forward * forwardDistance;
					// For example, randomBombAngle 25 gives an angle between -25 and 25. posRandom
					// then lies randomDistance from the target, along its facing turned by up to
					// 25 degrees about the vertical axis.
					Vector3 posRandom = target.cachedTransform.position + Quaternion.Euler(0, randomAngle, 0) * target.cachedTransform.forward * randomDistance;
					this.weaponManager.GetCurrent().OnAnimationAttack(0, Vector3.zero, target, false);
					this.weaponManager.GetCurrent().OnAnimationAttack(1, posForward, target, false);
					this.weaponManager.GetCurrent().OnAnimationAttack(2, posRandom, target, false);
				}
			}

			base.OnEvent(evdata);
		}

		/// <summary>
		/// Stop also restores rotateAnimated, which covers the case where the attack is cut off
		/// before success.
		/// </summary>
		public override void Stop()
		{
			base.Stop();
			this.mover.rotateAnimated = this.entity.config.GetBool("rotateAnimated", false);
		}
	}
}
