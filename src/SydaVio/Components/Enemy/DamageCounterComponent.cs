/*
 * Counts hits toward a rage state. Each OnDamageReceive adds one to the count until it reaches
 * damageCountMax, and the next hit enters rage for inRageMaxTime seconds with an animation speed
 * affector. OnUpdate takes one off the count after each `time` seconds without hits, and removes
 * the affector when rage runs out. Nothing runs until StartDamageCounter supplies the limits.
 */
using UnityEngine;
using SydaVio.Services;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.DamageSystem;

namespace SydaVio.Components.Enemy
{
    public class DamageCounterComponent : BaseComponent
    {
        private Animator animator;
		private AnimationSpeedModifierComponent animationSpeedModifierComponent;

        private int damageCount;
		private int damageCountMax;
		private float time;
		private float currentTime;
		private float inRageTime;
		private float inRageMaxTime;

		private float speedMod;

		private bool started;
		private bool inRage;

        public override void Awake()
        {
            base.Awake();
            damageCount = 0;
			time = 0;
			currentTime = 0;
			inRageTime = 0;
			started = false;
			inRage = false;

			this.animator            = GetComponent<Animator>();
            animationSpeedModifierComponent = GetComponent<AnimationSpeedModifierComponent>();
        }

		public bool InRage()
		{
			return inRage;
		}

		public void Clear()
		{
			damageCount = 0;
			currentTime = 0;
			inRageTime = 0;
			inRage = false;
		}

		/// <summary>
		/// timeout is the number of seconds between decay steps. speedMod is a percent, so 50 gives
		/// a rage speed factor of 1 + 50/100 = 1.5.
		/// </summary>
		public void StartDamageCounter(float timeout, float inRageTimeout, float speedMod, int damageCountMax)
		{
			this.time = timeout;
			this.started = true;
			this.damageCountMax = damageCountMax;
			this.inRageMaxTime = inRageTimeout;
			this.speedMod = speedMod;
		}

		public override void OnUpdate()
		{
			if(started == false) {
				return;
			}

			if(inRage)
			{
				inRageTime -= Time.deltaTime;
				if(inRageTime <= 0)
				{
					inRage = false;
					animationSpeedModifierComponent.RemoveSpeedAffector("[*]", "rage");
				}
			}

			// Each hit resets currentTime to 0, so decay only starts after `time` seconds with no
			// damage.
			currentTime += Time.deltaTime;
			if(currentTime >= time && damageCount > 0) 
			{
				damageCount--;
				currentTime = 0;
				GameController.Service<TextOverCharacterService>().Show(this.Entity, "Rage count: " +  damageCount, 0.3f);
			} 
			else if(damageCount <= 0)
			{
				// Holding the timer at zero while the count is empty means the first decay after a
				// new hit waits a full interval.
				currentTime = 0;
			}
		}

		public void OnDamageReceive(DamageBlock damageBlock) {
			// Hits taken during rage neither count nor play the Hit animation.
			if(inRage == true) {
				return;
			}

			// Example with damageCountMax 3: hits one to three raise the count to 3, then the
			// fourth finds 3 > 2 and starts rage. The count itself is not reset here.
			if(this.damageCount <= this.damageCountMax - 1) 
			{
				damageCount++;
				currentTime = 0;
				GameController.Service<TextOverCharacterService>().Show(Entity, "Rage count: " +  this.damageCount, 0.3f);
			}
			else
			{
				this.inRageTime = inRageMaxTime;
				this.inRage = true;
				// The affector is keyed "rage", and OnUpdate removes it by the same key.
				animationSpeedModifierComponent.AddSpeedAffector("[*]", "rage", 1.0f + (speedMod / 100.0f));
			}
			
			this.animator.CrossFadeIfExist("Hit", 0f, 1); 
		}
    }
}
