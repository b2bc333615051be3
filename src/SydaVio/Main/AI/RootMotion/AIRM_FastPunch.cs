/*
 * Node that performs a single quick punch with the weapon named by "weaponName". It is triggered
 * through the parent's storage and runs only while a "target" key exists and "fast_punch" parses
 * as true; AIRM_RetkinBossAttack writes these keys when its target comes within melee range. The
 * node stops the mover, equips the weapon, faces the target and plays the punch animation. The
 * animation's "punch" event deals the hit, and the node succeeds when layer 0 leaves its
 * "punch"-tagged state, which also clears the flag.
 */
using SydaVio;
using SydaVio.BTrees;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Components.Weapons;
using UnityEngine;
using SydaVio.Main.Interfaces;
using Apex.Common;

namespace SydaVio.Main.AI.RootMotion
{
    public class AIRM_FastPunch : BTNode
    {
        private Animator animator;

        /// <summary>
        /// Becomes true once layer 0 enters a state tagged "punch". Success waits for that layer to
        /// leave the tag again, so the node cannot finish before the animation has started.
        /// </summary>
        private bool isAnimationStarted;

        private WeaponManager weaponManager;

        IMover mover;
       

        public AIRM_FastPunch(GameEntity entity) : base(entity)
        {
            animator = entity.GetComponent<Animator>();
            weaponManager = entity.GetComponent<WeaponManager>();
            mover = entity.GetComponent<IMover>();
        }
        
        public override void Visit()
        {
            if(!RequestInterrupt())
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }
            switch (status)
            {
                case BTStatus.NODE_READY:
                    mover.Stop();
                    weaponManager.SetWeapon(GetConfigString("weaponName", null), null);

                    GameEntity target = parent.storage["target"] as GameEntity;

                    if (target != null)
                    {
                        mover.SetRotateTarget(target.cachedTransform, 0);
                    }
						

			        animator.CrossFadeIfExist("Punch_2", 0.1f, -1);
			        animator.PlayIfExist("AttackLayerDefault", -1, 0f);
			        isAnimationStarted = false;
                    status = BTStatus.NODE_RUNNING;
                    break;
                case BTStatus.NODE_RUNNING:
                    if (!isAnimationStarted)
                    {
                        isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
                    }
                    if(isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
                    {
                        // Clearing the flag makes RequestInterrupt fail on the next visit until
                        // something sets it again.
                        parent.storage["fast_punch"] = false;
                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
            }
        }

        public override void Stop()
        {
            // Clearing both keys means a new punch needs the trigger keys to be written again.
            parent.storage["fast_punch"] = false;
            parent.storage["target"] = null;
        }

        public override bool RequestInterrupt()
        {
            if (!parent.storage.ContainsKey("target"))
                return false;

            if (!parent.storage.ContainsKey("fast_punch"))
                return false;

            // The stored value goes through ToString and bool.Parse, so it must be a bool or the
            // text "True" or "False".
            bool val = bool.Parse(parent.storage["fast_punch"].ToString());

            return val;
        }

        /// <summary>
        /// Reports this node as not interruptible.
        /// </summary>
        public override bool CanInterrupt()
        {
            return false;
        }

        public override void OnEvent(object evdata)
        {
			var data = (string)evdata;

            if (data == "punch" )
            {
	            // The hit lands only while the configured weapon is still current. The aim point
	            // is one unit from the entity toward the target's mid-height.
	            if (weaponManager.GetCurrent().Name == GetConfigString("weaponName", null))
	            {
					var target = parent.storage["target"] as GameEntity;

		            if (target != null)
		            {
						var targetAxis = target.transform.position + new Vector3(0, target.height/2, 0) - entity.transform.position;
						targetAxis.Normalize();
						weaponManager.GetCurrent().OnAnimationAttack(0,entity.cachedTransform.position + targetAxis , target);
		            }

		            entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
				}

            }

            base.OnEvent(evdata);
        }
    }
}
