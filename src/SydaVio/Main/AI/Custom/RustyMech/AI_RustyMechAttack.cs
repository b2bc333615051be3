/*
 * Melee attack node. When ready, it checks that the stored target can be attacked and starts the
 * current weapon's attack. While running, it waits for an animator state tagged "punch" to begin
 * and then end, and succeeds at that point. Each "punch" event in between hits the target with the
 * next attack index.
 */
namespace SydaVio.Main.AI.Custom.RustyMech 
{ 
	using SydaVio.BTrees;
	using SydaVio.Components.Weapons;
	using SydaVio.Extensions;
	using SydaVio.Helpers;
	using UnityEngine;

	public class AI_RustyMechAttack : BTNode
	{
		private Animator animator;
		private WeaponManager weaponManager;
		private bool isAnimationStarted;
		private int punchCount;

		public AI_RustyMechAttack(GameEntity entity) : base(entity, null)
		{
			this.animator = entity.GetComponent<Animator>();
			this.weaponManager = entity.GetComponent<WeaponManager>();
		}

		public override void Visit()
		{
			switch (this.status)
			{
				case BTStatus.NODE_READY:
					this.status = BTStatus.NODE_RUNNING;
					this.punchCount = 0;
					this.isAnimationStarted = false; 
					var target = this.parent.storage["target"] as GameEntity;

					if (!InteractionHelper.IsAttackable(target, this.entity))
					{
						this.status = BTStatus.NODE_FAILURE;
						return;
					}

					weaponManager.GetCurrent().Attack(-1);

					break;
				case BTStatus.NODE_RUNNING:

					if (!this.isAnimationStarted)
					{
						// This works in two stages: first it waits for the punch-tagged state to
						// appear, so the node cannot succeed before the animation has started.
						this.isAnimationStarted = this.animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
					}

					if (this.isAnimationStarted && !this.animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
					{
						this.status = BTStatus.NODE_SUCCESS;
					}

					break;
			}
		}

		public override void OnEvent(object evdata)
		{
			string message = ((string)evdata);

			if (message == "punch")
			{
				GameEntity target = this.parent.storage["target"] as GameEntity;

				if (target != null)
				{
					Vector3 _direction = target.transform.position - entity.transform.position;
					_direction.Normalize();
					// The hit lands one unit from the entity toward the target. punchCount, reset
					// when the node starts, gives successive events the indices 0, 1 and 2.
					weaponManager.GetCurrent().OnAnimationAttack(this.punchCount, entity.cachedTransform.position + _direction, target, false);
					punchCount++;
				}
			}

			base.OnEvent(evdata);
		}
	}
}
