/*
 * Performs one melee attack on the target stored by the parent and finishes when the punch
 * animation ends. Every visit first re-checks the target: a missing target fails the node. A
 * target beyond fight_distance also clears the entity's enemy relationships before failing. Hits
 * are applied from "punch" animation events, each passing a running punch index to the weapon.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Entities;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Extensions;
using SydaVio.Helpers;

namespace SydaVio.Main.AI.Custom.Mech
{
    public class AI_MechAttack : BTNode
    {
        private Mover mover;
        private Animator animator;
        private WeaponManager weaponManager;

        private bool isAnimationStarted;
        private int punchCount;

        public AI_MechAttack(GameEntity entity)
            : base(entity)
        {
            mover = entity.GetComponent<Mover>();
            animator = entity.GetComponent<Animator>();
            weaponManager = entity.GetComponent<WeaponManager>();
        }

        public override void Visit()
        {
            GameEntity localTarget = parent.storage["target"] as GameEntity;
            if (localTarget == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            float distance = Vector3.Distance(localTarget.cachedTransform.position, entity.cachedTransform.position);
            // Example with the default of 35: a target 40 units away drops all enemy relations and
            // fails, while one 30 away continues. The check uses full 3D distance.
            if (distance > GetConfigFloat("fight_distance", 35f))
            {
                entity.GetComponent<RelationshipComponent>().ClearByType("enemy");
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                    status = BTStatus.NODE_RUNNING;
                    punchCount = 0;
                    isAnimationStarted = false;

                    // A target that InteractionHelper.IsAttackable rejects fails the node before
                    // the weapon's Attack is started.
                    if(!InteractionHelper.IsAttackable(localTarget, entity))
                    {
                        status = BTStatus.NODE_FAILURE;
                    }

                    if(status != BTStatus.NODE_FAILURE)
                    {
                        weaponManager.GetCurrent().Attack();
                    }
                    break;

                case BTStatus.NODE_RUNNING:
                {
                    // Success needs a punch-tagged state to be entered and then left. Until the
                    // first one is seen, the node keeps running.
                    if (!isAnimationStarted)
                    {
                        isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
                    }

                    if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
                }
            }
        }

        public override void OnEvent(System.Object evdata)
        {
            string func = (string)evdata;
            if (func == "punch")
            {
                GameEntity targetEntity = parent.storage["target"] as GameEntity;

                if (targetEntity != null)
                {
                    Vector3 dv = targetEntity.transform.position - entity.transform.position;
                    dv.Normalize();

                    // The hit point is one unit from the mech toward the target. punchCount is
                    // reset to 0 at the start of each attack, so punches are numbered from 0.
                    weaponManager.GetCurrent().OnAnimationAttack(punchCount, entity.cachedTransform.position + dv, targetEntity);

                    ++punchCount;
                }
            }

            base.OnEvent(evdata);
        }
    }
}
