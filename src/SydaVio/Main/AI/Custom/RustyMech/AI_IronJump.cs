/*
 * Runs a jump attack at the target held in the parent's storage. OnStart plays SpellJump and aims
 * at a landing point that is the weapon's range short of the target along the entity's facing. It
 * also reads start, air and overall timeouts from the weapon config, works out a speed and
 * disables collision. Visit issues one move after the start delay and succeeds once the animator
 * leaves SpellJump, then calls OnStop to restore speed and collision. A "punch" animation event
 * makes the current weapon attack the target.
 */
namespace SydaVio.Main.AI.Custom.RustyMech
{
    using SydaVio.BTrees;
    using SydaVio.Components.Character;
    using SydaVio.Components.Weapons;
    using UnityEngine;
	using SydaVio.Extensions;

	public class AI_IronJump : BTNode
	{
		private Animator animator;
		private Mover mover;
		private WeaponManager weaponManager;
		private bool isAnimationStarted;

		private GameEntity target;
		float _timeout = 0.8f;

		float _lenghtJumpTime;
		float _startTime;


		bool firstJump = true;
		float speed;

		public AI_IronJump(GameEntity entity) : base(entity, null)
		{
			this.animator = entity.GetComponent<Animator>();
			this.mover = entity.GetComponent<Mover>();
			this.weaponManager = entity.GetComponent<WeaponManager>();
		}
        
		public override void Visit()
		{
			// If the target disappears mid-jump, OnStop runs before the node fails, so the
			// collision and speed changed by OnStart are restored.
			if (!this.parent.storage.Contains("target"))
			{
				if (this.status == BTStatus.NODE_RUNNING)
					OnStop();
				this.status = BTStatus.NODE_FAILURE;
				return;
			}

			target = this.parent.storage["target"] as GameEntity;

			if (target == null)
			{
				if (this.status == BTStatus.NODE_RUNNING)
					OnStop();
				this.status = BTStatus.NODE_FAILURE;
				return;
			}

			switch (this.status)
			{
				case BTStatus.NODE_READY:
					this.status = BTStatus.NODE_RUNNING;
					this.isAnimationStarted = false;
					OnStart();
					break;
				case BTStatus.NODE_RUNNING:
					{
						if (_timeout > 0f)
						{
							// The move is issued once, on the first frame after the start delay
							// ends, and only while action_timeout and the air time are both
							// positive. firstJump, reset in OnStart, blocks any repeat.
							if (_startTime <= 0 && _lenghtJumpTime > 0f && firstJump)
							{
								this.mover.AddTarget(target.cachedTransform.position - entity.cachedTransform.forward * this.weaponManager.GetCurrent().config.GetFloat("range", 0), 0.4f);
								this.mover.SetSpeed(speed);
								firstJump = false;
							}
						}

						_startTime -= Time.deltaTime;

						if (_startTime <= 0)
							_lenghtJumpTime -= Time.deltaTime;

                        // Completion follows the animator's base layer, not the timers.
                        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("SpellJump"))
						{
							this.status = BTStatus.NODE_SUCCESS;

							OnStop();
						}
					}
					break;
			}
		}

		public override void OnEvent(object evdata)
		{
			string message = (string)evdata;
			if (message == "punch")
			{
				if (target != null)
				{
					Vector3 _direction = target.transform.position - entity.transform.position;
					_direction.Normalize();
					weaponManager.GetCurrent().OnAnimationAttack(0, entity.transform.position + _direction, target, false);
				}
			}

			base.OnEvent(evdata);
		}

		void OnStart()
		{
			mover.Stop();

			animator.CrossFadeIfExist("SpellJump", 0);
            
            Vector3 dist = (target.cachedTransform.position - entity.cachedTransform.forward * this.weaponManager.GetCurrent().config.GetFloat("range", 0)) - entity.cachedTransform.position;

			mover.SetRotateTarget(target.cachedTransform.position - entity.cachedTransform.forward * this.weaponManager.GetCurrent().config.GetFloat("range", 0));
			_startTime = this.weaponManager.GetCurrent().config.GetFloat("action_timeout_start", 0);
			_lenghtJumpTime = this.weaponManager.GetCurrent().config.GetFloat("action_timeout_air", 0);
			_timeout = this.weaponManager.GetCurrent().config.GetFloat("action_timeout", 0);

			// The speed covers the path in the air time: a 12-unit path with action_timeout_air
			// 0.6 gives 20. With an air time of 0 the division gives a non-finite value, but Visit
			// then never issues the move.
			speed = dist.magnitude / _lenghtJumpTime;
			firstJump = true;
			mover.DisableCollision();
		}

		public void OnStop()
		{
			mover.ResetSpeed();
			mover.EnableCollision();

			mover.Stop();
		}
	}
}
