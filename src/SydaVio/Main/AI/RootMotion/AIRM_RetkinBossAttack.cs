/*
 * Boss attack node driven by animation events. On entry it plays the prepare layer and
 * "firstLayerAnimation", and can face the target. Each "punch" event fires the current weapon's
 * attack with a rising punch index. If the target is closer than "meeleAttackDistance", the node
 * fails and writes "fast_punch" and the target into the grandparent's storage; these are the keys
 * AIRM_FastPunch checks. While running, it ends on "timeout" or a Death state, and turns the
 * entity toward the target while lookBeforeStop holds.
 */
using SydaVio;
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Entities.Enemies;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Main.AI.GroupAi;
using SydaVio.Components.Weapons;
using UnityEngine;
using SydaVio.Main.Interfaces;
using SydaVio.Components;
using SydaVio.Helpers;
using Apex.WorldGeometry;


namespace SydaVio.Main.AI.RootMotion
{
    /**
     * Script waits animation event "punch" to call weapon.OnAnimationAttack
     */
    public class AIRM_RetkinBossAttack : BTNode
    {
        Animator animator;

        /// <summary>
        /// Index passed to OnAnimationAttack. It is reset on entry and rises after each "punch"
        /// event, so the first event uses 0 and the second uses 1.
        /// </summary>
        int punchIndex = 0;

        string targetVar = "target";

        WeaponManager weaponManager;

        IMover mover;

        bool isAnimationStarted;

        /// <summary>
        /// Read from the weapon config on entry. The "stoplook" event clears it, which ends turning
        /// partway through the attack.
        /// </summary>
        bool lookBeforeStop;

        float time;

        /// <summary>
        /// Smoothed value in the range -1 to 1, fed to the animator's "turn" parameter.
        /// </summary>
        float turnAmount = 0;

        public AIRM_RetkinBossAttack(GameEntity entity):base(entity)
        {
            animator = entity.GetComponent<Animator>();
            weaponManager = entity.GetComponent<WeaponManager>();
            mover = entity.GetComponent<IMover>();
        }

        public override void Visit()
        {
            if(!parent.storage.ContainsKey(targetVar))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }
            
            GameEntity target = parent.storage["target"] as GameEntity;
            if(target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }
            
            // A target that can no longer be attacked ends the node with success, not failure.
            if(!InteractionHelper.IsAttackable(target,null))
            {
                status = BTStatus.NODE_SUCCESS;
                return;
            }
        
            float dist = entity.GetEffectiveDistance(target.gameObject);

            // The melee check comes before the switch, so it can cut off an attack that is already
            // running.
            if (dist < GetConfigFloat("meeleAttackDistance", 0))
            {
                parent.parent.storage["fast_punch"] = true;
                parent.parent.storage["target"] = target;
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch(status)
            {
                case BTStatus.NODE_READY:
                    punchIndex = 0;
                    time = 0;
                    turnAmount = 0;
                    status = BTStatus.NODE_RUNNING;
                    isAnimationStarted = false;
                    if(weaponManager.GetCurrent().config.GetBool("lookBeforeAttack", false))
                    {
                        if (target != null)
                        {
                            mover.SetRotateTarget(target.transform, 0);
                        }
                    }
                    lookBeforeStop = weaponManager.GetCurrent().config.GetBool("lookBeforeStop", false);

			        animator.PlayIfExist("AttackLayerPrepare", -1, 0f);
			        animator.PlayIfExist(GetConfigString("firstLayerAnimation", null), -1, 0f);
			        break;
                case BTStatus.NODE_RUNNING:
                    time += Time.deltaTime;
                    
                    float timeout = GetConfigFloat("timeout", -1f);
                    // A timeout that is not positive (the default is -1) turns off the time limit.
                    if(timeout >0 && time>=timeout)
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }

                    // This runs after the timeout check, so a Death state overrides a success set
                    // in the same visit.
                    if(animator.GetCurrentAnimatorStateInfo(0).IsName("Death"))
                    {
                        status = BTStatus.NODE_FAILURE;
                    }

                    

                    Vector3 dir2 = target.cachedTransform.position - entity.cachedTransform.position;
                    dir2.y = 0;
                    dir2.Normalize();
                    // Signed angle: Vector3.Angle gives 0 to 180, and the sign comes from the
                    // negated y of the cross product. A target 90° to the entity's right gives
                    // -90.
                    float angle = Vector3.Angle(entity.cachedTransform.forward, dir2)*-Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, dir2).y );
                    

                    // Turning happens only while lookBeforeStop is set and the target is at least
                    // "angleOffset" (default 25°) away from the facing direction.
                    if(Mathf.Abs(angle)>=GetConfigFloat("angleOffset", 25) && lookBeforeStop)
                    {
                        TurnTo(target);
                    }
                    break;
                    
            }
        }

        public override void OnEvent(object evdata)
        {
			var data = (string)evdata;
           
	        if (data == "stoplook")
	        { 
		        lookBeforeStop = false;
	        }
			if (data == "punch")
            {
				var target = parent.storage[targetVar] as GameEntity;

	            if (target != null)
	            {
					var targetAxis = target.transform.position + new Vector3(0, target.height/2, 0) - entity.transform.position;
					targetAxis.Normalize();
					weaponManager.GetCurrent().OnAnimationAttack(punchIndex,entity.cachedTransform.position + targetAxis , target);
	            }

	            entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
                punchIndex ++;
            }

            base.OnEvent(evdata);
        }

        /// <summary>
        /// The config key "canInterapt" (default false) decides whether the node can be
        /// interrupted.
        /// </summary>
        public override bool CanInterrupt()
        {
            return GetConfigBool("canInterapt", false);
        }

        void TurnTo(GameEntity target)
        {
            var dir = target.cachedTransform.position - entity.cachedTransform.position;
            dir.y = 0;
            dir.Normalize();
            var angle = Vector3.Angle(entity.cachedTransform.forward, dir)*-Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, dir ).y );

            // The goal is angle/90, clamped to -1..1. Two lerps, each at 15 × deltaTime, ease
            // turnAmount toward it. An angle of -45 gives a goal of -0.5.
            var rate = Mathf.Lerp(turnAmount, Mathf.Clamp(angle/ 90, -1, 1), Time.deltaTime * 15);
            turnAmount = Mathf.Lerp(turnAmount, rate, Time.deltaTime * 15);
            
            
            animator.SetFloat("turn", turnAmount);
            ApplyExtraTurnRotation();
        }

        void ApplyExtraTurnRotation()
        {
            // Adds a yaw of -turnAmount × "turnspeed" (default 45) degrees per second. With
            // turnAmount at -1, the entity rotates +45°/s, toward a target on its right.
            entity.cachedTransform.Rotate(0, -turnAmount * GetConfigFloat("turnspeed", 45) * Time.deltaTime, 0);
        }
        
        public override void Stop()
        {
			// Returns to "Move", and plays "exit" if layer 2 is still in a punch-tagged state.
			animator.PlayIfExist( "Move", -1, 0f);

		    if(animator.GetCurrentAnimatorStateInfo(2).IsTag("punch")){
			    animator.PlayIfExist("exit", -1, 0f);
			}
		}
	}
}
