/*
 * Runs the two-foot close attack as a behavior-tree leaf. It first turns the entity toward the
 * target held in the parent's storage under "target", feeding a smoothed value into the animator's
 * "turn" parameter and yawing the transform. Once the remaining angle drops below "angleOffset",
 * it calls Attack on the current weapon, then waits for the base animator layer to enter and leave
 * a "punch"-tagged state before reporting success. Damage comes from animation events instead:
 * OnEvent maps digits in a "punch" string to bone names, and Punch hits entities gathered around
 * that bone. A missing, null or unattackable target fails the node on any visit.
 */
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using System;
using UnityEngine;

namespace SydaVio.AI.Custom.Excavator
{
    /// <summary>
    /// Нода, обрабатывающая атаки экскаватора двумя ногами.
    /// </summary>
    public class AI_ExcavatorTwoFootAttackNode : BTNode
    {
        #region Fields

        private Animator animator;

        /// <summary>
        /// Текущее действие, выполняющееся сейчас.
        /// </summary>
        private Action action;
        /// <summary>
        /// Менеджер оружия.
        /// </summary>
        private WeaponManager weaponManager;

        /// <summary>
        /// Smoothed turn value carried across frames; TurnTo clamps the value it eases toward to
        /// [-1, 1]. It is not reset when the node restarts, so a new attack eases on from the last
        /// value.
        /// </summary>
        private float turnAmount = 0;

        /// <summary>
        /// Latches once a "punch"-tagged state has been seen, so success waits for the punch to
        /// start and then end rather than passing before the animator reaches it.
        /// </summary>
        private bool isAnimationStarted;

        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор.
        /// </summary>
        public AI_ExcavatorTwoFootAttackNode(GameEntity entity) : base(entity, null)
        {
            this.animator = entity.GetComponent<Animator>();

            this.weaponManager = entity.GetComponent<WeaponManager>();
            // Failing here matters because TurnTo and Punch call weaponManager.GetCurrent() with
            // no null check.
            if (this.weaponManager == null)
            {
                throw new Exception("Weapon manager is null: " + entity.name);
            }
        }

        #endregion

        #region Methods

        /// <see cref="BTNode.Visit"/>
        public override void Visit()
        {
            // Checked on every visit, including while running, so losing the target mid-turn or
            // mid-punch ends the node with failure.
            if (!entity.IsHaveTarget())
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

            if (!InteractionHelper.IsAttackable(target))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                // The first visit only arms the state machine with the Turn action; turning begins
                // on the next visit.
                case BTStatus.NODE_READY:
                    isAnimationStarted = false;
                    status = BTStatus.NODE_RUNNING;
                    action = Action.Turn;
                    break;
                case BTStatus.NODE_RUNNING:
                    if (action == Action.Turn)
                    {
                        TurnTo(target);
                    }
                    else if (action == Action.Attack)
                    {
                        // The turn blend eases toward zero during the punch; only the animator
                        // value changes, and turnAmount keeps its last value.
                        animator.SetFloat("turn", Mathf.Lerp(animator.GetFloat("turn"), 0, Time.deltaTime));

                        if (!isAnimationStarted)
                        {
                            // The base layer may not switch to the punch state on the frame Attack
                            // was called, so the latch is polled every frame.
                            isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
                        }
                        // Success is reported on the first frame after the punch-tagged state has
                        // been left.
                        if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
                        {
                            status = BTStatus.NODE_SUCCESS;
                        }
                    }
                    break;
            }
        }

        private void TurnTo(GameEntity target)
        {
            Vector3 dir = target.cachedTransform.position - entity.cachedTransform.position;
            dir.y = 0;
            dir.Normalize();
            // Vector3.Angle is unsigned (0 to 180), so the sign comes from the cross product's y.
            // A target 45° to the right gives a positive y and a turnAngle of -45, which
            // ApplyExtraTurnRotation turns into a clockwise yaw.
            float turnAngle = Vector3.Angle(entity.cachedTransform.forward, dir) * -Mathf.Sign(Vector3.Cross(entity.cachedTransform.forward, dir).y);

            // Two chained lerps with t = deltaTime * 15 give a soft approach. At 60 fps (t =
            // 0.25), starting from 0 toward -0.5, newTurn is -0.125 and turnAmount becomes
            // -0.03125. Mathf.Lerp clamps t to 1, so at 15 fps or less the value jumps straight to
            // the clamped target.
            float newTurn = Mathf.Lerp(turnAmount, Mathf.Clamp(turnAngle / 90, -1, +1), Time.deltaTime * 15);
            this.turnAmount = Mathf.Lerp(turnAmount, newTurn, Time.deltaTime * 15);
            animator.SetFloat("turn", this.turnAmount);

            ApplyExtraTurnRotation();

            // Attack is called once per run because the action switches here and TurnTo is not
            // called again; with the default offset of 25, the weapon fires once the target is
            // within 25° either side.
            if (Mathf.Abs(turnAngle) < GetConfigFloat("angleOffset", 25))
            {
                this.weaponManager.GetCurrent().Attack();
                action = Action.Attack;
            }
        }

        private void ApplyExtraTurnRotation()
        {
            // Yaw in degrees for this frame: a turnAmount of -0.5 with the default turnSpeed of
            // 180 turns 90° per second toward the target.
            this.entity.cachedTransform.Rotate(0, -this.turnAmount * GetConfigFloat("turnSpeed", 180) * Time.deltaTime, 0);
        }

        public override bool CanInterrupt()
        {
            return false;
        }

        public override void OnEvent(object evdata)
        {
            string data = evdata as string;
            // Each digit is tested on its own, so one event such as "punch02" hits around both
            // MechRLegAnkle and MechPelvis002Bone001.
            if (data.StartsWith("punch"))
            {
                if (data.Contains("0"))
                {
                    Punch("MechRLegAnkle");
                }
                if (data.Contains("1"))
                {
                    Punch("MechLLegAnkle");
                }
                if (data.Contains("2"))
                {
                    Punch("MechPelvis002Bone001");
                }
            }

            base.OnEvent(evdata);
        }

        private void Punch(string detailName)
        {
            Transform ankle = entity.cachedTransform.AdvancedFind(detailName);
            // Entities are gathered from the bone's world position along the entity's forward
            // direction, using the current weapon's sector and attack range; the bone lookup
            // result is used without a null check.
            GameEntity[] ranged = Main.Helpers.DamageSenderHelper.GetRangedEntities(entity, ankle.position, entity.cachedTransform.forward, this.weaponManager.GetCurrent().GetSector(0, 45f), 1, this.weaponManager.GetCurrent().GetAttackRange());
            DamageSystem.Components.DamageProcessor damageProcessor = entity.GetComponent<DamageSystem.Components.DamageProcessor>();
            for (int i = 0; i < ranged.Length; i++)
            {
                // The excavator's own object and GiantBossPart entities are skipped, so only other
                // entities receive the damage block.
                if (ranged[i].gameObject != entity.gameObject && !(ranged[i] is SydaVio.Entities.Enemies.Giant.GiantBossPart))
                {
                    damageProcessor.SendDamage(ranged[i], this.weaponManager.GetCurrent().GetDamageBlock(), null);
                }
            }
            // The weapon's "on_punch_weapon_fx_effect" list is attached and then detached in the
            // same call, using the entity's "fxBank" config.
            GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), this.weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
            GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), this.weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
            // The sound event name is built from the entity and weapon names: an entity named
            // Excavator with a weapon named Foot posts Excavator_Punch_Foot_0_Action.
            entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
        }

        #endregion

        #region Enums

        /// <summary>
        /// Turn runs until the target is within angleOffset; Attack then waits for the punch
        /// animation to finish. NODE_READY always restarts at Turn.
        /// </summary>
        private enum Action
        {
            Turn,
            Attack
        }

        #endregion
    }
}
