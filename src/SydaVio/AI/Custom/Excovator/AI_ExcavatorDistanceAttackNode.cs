/*
 * Drives the excavator's ranged attack as a leaf node. On start it loads the weapons named in its
 * "weapons" config and plays the prepare animation; each running visit then steers the animator's
 * "turn" parameter toward the target and checks for timeout or death. Shots come from animation
 * events: an exact "punch" event makes every loaded weapon attack toward the target's mid-height.
 * The node succeeds once the target is no longer attackable or comes inside "distance", and Stop
 * plays the end animation and zeroes the turn.
 */
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Extensions;
using SydaVio.Helpers;
using System;
using UnityEngine;

namespace SydaVio.AI.Custom.Excovator
{
    /// <summary>
    /// Нода, обрабатывающая дальние атаки экскаватора.
    /// </summary>
    public class AI_ExcavatorDistanceAttackNode : BTNode
    {
        #region Fields

        private Animator animator;

        private float turnAmount = 0;

        private bool isAnimationStarted;

        private float time;
        private SydaVio.Components.Weapons.Weapon[] weapons;

        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор.
        /// </summary>
        public AI_ExcavatorDistanceAttackNode(GameEntity entity) : base(entity, null)
        {
            this.animator = entity.GetComponent<Animator>();
        }

        #endregion

        #region Methods

        /// <see cref="BTNode.Visit"/>
        public override void Visit()
        {
            // The key is checked before storage is read, and both a missing and a null target fail
            // the node.
            if (!parent.storage.ContainsKey("target"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            GameEntity target = parent.storage["target"] as GameEntity;
            if (target == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            // An unattackable target ends this node with success rather than failure.
            if (!InteractionHelper.IsAttackable(target))
            {
                status = BTStatus.NODE_SUCCESS;
                return;
            }

            var distToTarget = entity.GetEffectiveDistance(target.gameObject);
            // Checked on every visit, so an enemy stepping inside "distance" ends the ranged
            // attack with success.
            if (distToTarget < GetConfigFloat("distance", 0))
            {
                status = BTStatus.NODE_SUCCESS;
                return;
            }
            switch (status)
            {
                case BTStatus.NODE_READY:
                    time = 0f;
                    turnAmount = 0;
                    status = BTStatus.NODE_RUNNING;
                    isAnimationStarted = false;
                    {
                        // The weapon list is loaded each time the node starts, with one entry per
                        // name in "weapons"; OnEvent fires every entry.
                        string[] weaponNames = GetConfigStringArray("weapons");
                        weapons = new SydaVio.Components.Weapons.Weapon[weaponNames.Length];

                        for (int i = 0; i < weapons.Length; i++)
                        {
                            weapons[i] = entity.gameObject.LoadWeaponByName(weaponNames[i]);
                        }
                    }
                    animator.PlayIfExist("Excavator_Punch_2_Prepare");
                    break;
                case BTStatus.NODE_RUNNING:
                    time += Time.deltaTime;
                    // The default of -1 disables the timeout, leaving only range, attackability
                    // and death to end the node. With a timeout of 3, success is set once the
                    // accumulated time reaches 3.
                    float timeout = GetConfigFloat("timeout", -1);
                    if (timeout > 0 && time >= timeout)
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }
                    // Checked after the timeout, so a Death state on the same frame turns a
                    // success into failure; TurnTo still runs that frame.
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("Death"))
                    {
                        status = BTStatus.NODE_FAILURE;
                    }
                    // Only the animator's turn value is updated here; this node's TurnTo does not
                    // rotate the transform.
                    TurnTo(target);
                    break;
            }
        }

        public override void OnEvent(object evdata)
        {
            string data = evdata as string;
            // Only the exact string "punch" fires; numbered variants such as "punch0" are passed
            // straight to the base handler.
            if (data == "punch")
            {
                GameEntity target = parent.storage["target"] as GameEntity;
                if (target != null)
                {
                    for (int i = 0; i < weapons.Length; i++)
                    {
                        // Aims from the entity's pivot to half the target's height above its
                        // pivot; each shot's origin is one unit along that direction from the
                        // entity.
                        var dir = target.transform.position + new Vector3(0, target.height / 2, 0) - entity.transform.position;
                        dir.Normalize();
                        weapons[i].OnAnimationAttack(0, this.entity.cachedTransform.position + dir, target);
                    }
                }
                // The sound name uses the first weapon, so weapons needs at least one entry
                // whenever a punch event arrives.
                entity.transform.AudioPostEvent(this.entity.name + "_Punch_" + this.weapons[0].Name + "_0_Action");
            }

            base.OnEvent(evdata);
        }

        public override bool CanInterrupt()
        {
            // Interruptibility is read from the "canInterapt" config flag.
            return GetConfigBool("canInterapt");
        }

        private void TurnTo(GameEntity target)
        {
            Vector3 dir = target.cachedTransform.position - entity.cachedTransform.position;
            dir.y = 0;
            dir.Normalize();
            float turnAngle = Vector3.Angle(entity.cachedTransform.forward, dir) * -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, dir).y);

            float newTurn = Mathf.Lerp(turnAmount, Mathf.Clamp(turnAngle / 90, -1, +1), Time.deltaTime * 15);
            this.turnAmount = Mathf.Lerp(turnAmount, newTurn, Time.deltaTime * 15);
            animator.SetFloat("turn", this.turnAmount);
        }

        private void ApplyExtraTurnRotation()
        {
            this.entity.cachedTransform.Rotate(0, -this.turnAmount * 45 * Time.deltaTime, 0);
        }

        public override void Stop()
        {
            // Resets the turn blend and plays the end animation whenever the node is stopped,
            // whatever state it was in.
            animator.SetFloat("turn", 0);
            animator.PlayIfExist("Excavator_Punch_2_End");
        }

        #endregion
    }
}
