/*
 * Runs the excavator's four-foot attack as a leaf node without any turning. On the first visit it
 * calls Attack on the current weapon, then waits for the base animator layer to enter and leave a
 * "punch"-tagged state before reporting success. Damage is driven by animation events, where
 * digits 0 to 3 in a "punch" string each pick one ankle bone and Punch hits entities around it. A
 * missing, null or unattackable target fails the node on any visit.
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

namespace SydaVio.AI.Custom.Excovator
{
    /// <summary>
    /// Нода, обрабатывающая атаки экскаватора четырьмя ногами.
    /// </summary>
    public class AI_ExcavatorFourFootAttackNode : BTNode
    {
        #region Fields

        private Animator animator;

        /// <summary>
        /// Менеджер оружия.
        /// </summary>
        private WeaponManager weaponManager;

        private float turnAmount = 0;

        /// <summary>
        /// Reset on each start so that a punch from an earlier run does not count toward this one.
        /// </summary>
        private bool isAnimationStarted;

        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор.
        /// </summary>
        public AI_ExcavatorFourFootAttackNode(GameEntity entity) : base(entity, null)
        {
            this.animator = entity.GetComponent<Animator>();

            this.weaponManager = entity.GetComponent<WeaponManager>();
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
            // Checked on every visit, so losing the target during the punch ends the node with
            // failure.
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
                case BTStatus.NODE_READY:
                    isAnimationStarted = false;
                    // Attack fires on the same visit that arms the node, with no turn or delay;
                    // the sequence's facing check decides when this node runs.
                    this.weaponManager.GetCurrent().Attack();
                    status = BTStatus.NODE_RUNNING;
                    break;
                case BTStatus.NODE_RUNNING:
                    if (!isAnimationStarted)
                    {
                        // Polled every frame because the animator may reach the punch state a few
                        // frames after Attack.
                        isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
                    }
                    // Success is reported on the first frame after the tagged state has been left.
                    if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
            }
        }

        public override void OnEvent(object evdata)
        {
            string data = evdata as string;
            // Digits are tested on their own, so "punch13" hits around both MechLLegAnkle and
            // MechRLegAnkle001 in one event.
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
                    Punch("MechLLegAnkle001");
                }
                if (data.Contains("3"))
                {
                    Punch("MechRLegAnkle001");
                }
            }

            base.OnEvent(evdata);
        }

        private void Punch(string detailName)
        {
            // A null target skips only the damage; the effects and sound below still play.
            GameEntity target = parent.storage["target"] as GameEntity;
            if (target != null)
            {
                Transform ankle = entity.cachedTransform.AdvancedFind(detailName);
                GameEntity[] ranged = Main.Helpers.DamageSenderHelper.GetRangedEntities(entity, ankle.position, entity.cachedTransform.forward, this.weaponManager.GetCurrent().GetSector(0, 45f), 1, this.weaponManager.GetCurrent().GetAttackRange());
                DamageSystem.Components.DamageProcessor damageProcessor = entity.GetComponent<DamageSystem.Components.DamageProcessor>();
                for (int i = 0; i < ranged.Length; i++)
                {
                    // The entity's own object and GiantBossPart entities are excluded from the
                    // damage.
                    if (ranged[i].gameObject != entity.gameObject && !(ranged[i] is SydaVio.Entities.Enemies.Giant.GiantBossPart))
                    {
                        damageProcessor.SendDamage(ranged[i], this.weaponManager.GetCurrent().GetDamageBlock(), null);
                    }
                }
            }
            // The weapon's punch effects are attached and then detached in the same call, using
            // the entity's "fxBank" config.
            GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), this.weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
            GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), this.weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
            entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");
        }

        #endregion
    }
}
