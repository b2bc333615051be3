/*
 * Behaviour-tree node that makes a turret attack parent.storage["target"] once. The first visit
 * starts an attack on the current weapon and finds the rotating part; later visits turn that part
 * toward the target, offset by the configured angle. The node succeeds once the layer-0 animator
 * state has carried the "punch" tag and then left it, so it spans one full punch animation.
 * OnEvent handles a "punch" event by aiming the weapon's animation attack at the target's
 * mid-height and posting an audio event built from the entity and weapon names.
 */
using System;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Components;
using SydaVio.BTrees;
using Apex.WorldGeometry;
using Apex.PathFinding;
using Apex.Common;
using SydaVio.Main.Helpers;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;
using SydaVio.Components.Weapons;
using SydaVio.Main.AI.Moving;


namespace SydaVio.Main.AI.Turret
{
	public class AI_TurretAttack : BTNode
	{
        bool isAnimationStarted;
		Transform           rotateTransform;
		WeaponManager       weaponManager;
		Animator            animator;

		public AI_TurretAttack(GameEntity entity)
			: base (entity)
		{
			weaponManager = entity.GetComponent<WeaponManager>();
			animator = entity.GetComponent<Animator>();
		}

		public override void Visit()
		{
			if(!parent.storage.ContainsKey("target"))
			{
				status = BTStatus.NODE_FAILURE;
				parent.Sleep(1.0f);
				return;
			}

			GameEntity target = parent.storage["target"] as GameEntity;
		
			if(target == null)
			{
				status = BTStatus.NODE_FAILURE;
				parent.Sleep(1.0f);
				return;
			}


			switch(status)
			{
			case BTStatus.NODE_READY:

			
				weaponManager.GetCurrent().Attack(-1);

                // This flag is reset for each attack so completion is judged against this attack's
                // animation only.
                isAnimationStarted = false;

				rotateTransform = entity.cachedTransform.AdvancedFind(GetConfigString("rotateTransform"));

				status = BTStatus.NODE_RUNNING;
				break;
			case BTStatus.NODE_RUNNING:
				
                LookAtTarget(target);

				if(!isAnimationStarted)
				{
                    // The flag stays false until the animator actually enters a punch-tagged
                    // state, which can be several frames after Attack.
                    isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");


				}

                if(isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
                { 
				    status = BTStatus.NODE_SUCCESS;
                }
                break;
			}
		}

		void LookAtTarget(GameEntity target)
		{
			Vector3 d = target.cachedTransform.position - entity.cachedTransform.position;
			d.y = 0;
			d.Normalize();

			// Time.deltaTime * 10 closes about a sixth of the remaining gap per frame at 60 fps.
			Quaternion q = Quaternion.Lerp(rotateTransform.rotation, Quaternion.Euler(0, GetConfigFloat("angle"), 0) * Quaternion.LookRotation(d), Time.deltaTime * 10);
			rotateTransform.rotation = q;
		}

		public override void OnEvent(object evdata)
		{
			string s = (string)evdata;

			if(s == "punch")
			{
				GameEntity target = parent.storage["target"] as GameEntity;

				// The aim point is the target's base raised by half its height; the direction is
				// then normalized.
				Vector3 d = target.transform.position + new Vector3(0, target.height / 2, 0) - entity.transform.position;
				d.Normalize();

				// The attack point is one unit from the entity's position, in the target's
				// direction.
				weaponManager.GetCurrent().OnAnimationAttack(0, entity.cachedTransform.position + d, target);

				entity.transform.AudioPostEvent (entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
			}


			base.OnEvent(evdata);
		}
	}
}
