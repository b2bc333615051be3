/*
 * Shows a shield animator child while the enemy's health component reports BafHealth. OnLoad finds
 * the shield from "protect_shield_transform" and hides it. OnUpdate activates it and plays "Idle"
 * when BafHealth turns on, and plays "disappear" when it turns off. isBafActive makes each switch
 * happen once.
 */
using SydaVio.Extensions;
using UnityEngine;
using SydaVio.Entities.Enemies;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Enemy
{
	public class SpellShieldComponent : BaseComponent
	{

		public override void OnLoad(SpaceStorage storage) {
			base.OnLoad(storage);

            Transform shieldTransform = this.Entity.cachedTransform.AdvancedFind(this.Entity.config.GetString("protect_shield_transform", ""));
			if(shieldTransform != null)
			{
				this.shieldAnimator = shieldTransform.GetComponent<Animator>();
				// The found transform is expected to carry an Animator.
				this.shieldAnimator.gameObject.SetActive(false);
			}

			this.isBafActive = false;
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			if(this.shieldAnimator != null && ((EnemyEntity)this.Entity).healthComponent.BafHealth && !this.isBafActive) {
				this.shieldAnimator.gameObject.SetActive(true);
				this.shieldAnimator.CrossFadeIfExist("Idle", 0f, 0);
				this.isBafActive = true;
			}

			if(this.isBafActive && ((EnemyEntity)this.Entity).healthComponent.BafHealth == false) {
				// The shield object is not deactivated here and stays active after the animation
				// is played.
				this.shieldAnimator.CrossFadeIfExist("disappear", 0f, 0);
				this.isBafActive = false;
			}
		}

		private bool isBafActive;

		private Animator shieldAnimator;
	}
}
