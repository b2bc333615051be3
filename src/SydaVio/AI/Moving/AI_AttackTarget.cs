/*
 * Performs one attack with the current weapon and follows it through the animator. The ready step
 * reads the weapon's shader effect lists, picks a target, validates it and calls Attack(-1). The
 * running step succeeds once layer 0 has entered and then left a state tagged "punch". OnEvent
 * applies hits from animation events, reading the target from the parent's storage and counting
 * punches in punchIndex. Stop swaps the begin shader effects for the end effects, clears trails
 * and cross-fades to Move or Idle.
 */
using SydaVio.Core;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Interfaces;
using SydaVio.Main.Services;
using UnityEngine;

namespace SydaVio.AI.Moving
{
    public class AI_AttackTarget : BTNode
    {
        private Animator animator;
        private WeaponManager weaponManager;
        /// <summary>
        /// Key into the parent node's storage for the target; it is re-read from the "var" config
        /// key (default "target") on each ready visit.
        /// </summary>
        private string targetVar = "target";
        private StarvationComponent starvationComponent;
        /// <summary>
        /// Hit counter passed to OnAnimationAttack; it is reset to 0 on each ready visit and
        /// incremented per "punch" event, so a two-hit animation uses 0 and then 1.
        /// </summary>
        private int punchIndex = 0;
        /// <summary>
        /// Latches true once layer 0 reaches a "punch"-tagged state; success needs it true and the
        /// tag gone.
        /// </summary>
        private bool isAnimationStarted;
        private bool lookAtTargetBeforePunch;
        private bool lookBeforeStop;
        private Transform targetTransform;
        private bool isFoodWeapon;
        private float time;

        private string[] shaderEffectBegin;
        private string[] shaderEffectEnd;
        private string shaderEffectsBank;

        public AI_AttackTarget(GameEntity entity) : base(entity)
        {
            animator = entity.GetComponent<Animator>();

            weaponManager = entity.GetComponent<WeaponManager>();
            if (weaponManager == null)
            {
                throw new System.Exception("Weapon manager is null: " + entity.name);
            }
            starvationComponent = entity.GetComponent<StarvationComponent>();
        }

        public override void Visit()
        {
            // Without a target the node fails on every visit, unless the current weapon's config
            // sets "foodWeapon".
            if (!entity.IsHaveTarget() && !weaponManager.GetCurrent().config.GetBool("foodWeapon", false))
            {
                status = BTStatus.NODE_FAILURE;
            }
            else {
                switch (status) {
                    case BTStatus.NODE_READY: {
                        // Shader lists are cached here so Stop can undo them; if Stop runs before
                        // any ready visit they are still null and StopShaderEffect skips them.
                        shaderEffectBegin = weaponManager.GetCurrent().config.GetStringArray("shaderEffectBegin");
                        shaderEffectEnd = weaponManager.GetCurrent().config.GetStringArray("shaderEffectEnd");
                        shaderEffectsBank = weaponManager.GetCurrent().config.GetString("shaderEffectBank", "");
                        StartShaderEffect();
                        punchIndex = 0;
                        time = 0;
                        targetVar = GetConfigString("var", "target");
                        status = BTStatus.NODE_RUNNING;
                        isFoodWeapon = weaponManager.GetCurrent().config.GetBool("foodWeapon", false);
                        isAnimationStarted = false;
                        entity.GetComponent<IMover>().Stop();

                        // The priority enemy wins over the stored target, while OnEvent later
                        // reads only the stored target under targetVar.
                        var mEntity = (entity.GetPriorityEnemy() ?? parent.storage[targetVar]) as GameEntity;
                        if (weaponManager.GetCurrent().config.GetBool("lookBeforeAttack", false)) {
                            if (mEntity != null) {
                                entity.SetRotateTarget(mEntity.transform, 0);
                            }
                        }

                        // A target that is not attackable fails the node, except that a food
                        // weapon may go on when the target is eatable.
                        if (!InteractionHelper.IsAttackable(mEntity, entity))
                        {
                            if (!isFoodWeapon || !InteractionHelper.IsEatable(mEntity))
                            {
                                status = BTStatus.NODE_FAILURE;
                            }
                        }
                        lookAtTargetBeforePunch = weaponManager.GetCurrent().config.GetBool("lookBeforePunch", false);
                        lookBeforeStop = weaponManager.GetCurrent().config.GetBool("lookBeforeStop", false);
                        targetTransform = mEntity != null ? mEntity.transform : null;

                        // Attack starts only when validation passed; otherwise the visit ends as
                        // failed with the begin shader effects already started.
                        if(status != BTStatus.NODE_FAILURE)
                            weaponManager.GetCurrent().Attack(-1);
                        break;
                    }
                    case BTStatus.NODE_RUNNING: {
                        // While either look flag is set, the entity keeps turning to the captured
                        // target; the "punch" and "stoplook" animation events clear them.
                        if (lookAtTargetBeforePunch || lookBeforeStop) {
                            entity.SetRotateTarget(targetTransform, 0);
                        }

                        if (!isAnimationStarted)
                        {
                            // Audio name example: an entity named Wolf with weapon Bite posts
                            // "Wolf_Punch_Bite_0_ActionStart", once per attack because the flag
                            // latches.
                            isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
                            if (isAnimationStarted)
                                entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_ActionStart");
                        }

                        if (isAnimationStarted)
                        {
                            if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
                            {
                                // A finished food-weapon attack sets the starvation component's
                                // state to false.
                                if (isFoodWeapon)
                                {
                                    starvationComponent.SetState(false);
                                }
                                status = BTStatus.NODE_SUCCESS;
                            }
                        }
                        break;
                    }
                }
                time += Time.deltaTime;
            }

        }

        public override void OnEvent(object evdata)
        {
            // evdata is cast directly, so a non-string event payload throws InvalidCastException.
            string eventName = (string) evdata;
            if (eventName == "stoplook") {
                lookBeforeStop = false;
            }
            if (eventName == "punch") {
                lookAtTargetBeforePunch = false;
                var mEntity = parent.storage[targetVar] as GameEntity;
                if (mEntity != null) {
                    // The aim point is one unit from the attacker toward the target's mid-height
                    // (its position plus half its height); with "isAoe" set, the target argument
                    // is null.
                    Vector3 dir = (mEntity.transform.position + new Vector3(0,mEntity.height/2,0)  - entity.transform.position);
                    dir.Normalize();
                    weaponManager.GetCurrent().OnAnimationAttack(punchIndex, entity.cachedTransform.position + dir,
                        weaponManager.GetCurrent().config.GetBool("isAoe", false) ? null : mEntity);
                }

                // The punch FX list is attached and then detached right away in the same call
                // sequence.
                GameController.Service<FXService>().AttachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));
                GameController.Service<FXService>().DeattachEffects(entity.gameObject, entity.config.GetString("fxBank", ""), weaponManager.GetCurrent().config.GetStringArray("on_punch_weapon_fx_effect"));

	            entity.transform.AudioPostEvent(entity.name + "_Punch_" + weaponManager.GetCurrent().Name + "_0_Action");

                punchIndex++;
            }
            base.OnEvent(evdata);
        }

        public override bool CanInterrupt()
        {
            // Reads the config key spelled "canInterapt" as it stands.
            return GetConfigBool("canInterapt");
        }

        public override void Stop()
        {
            // Shader effects are swapped before the base stop. The fallback animation depends on
            // root motion: Move when it is applied, Idle otherwise.
            StopShaderEffect();
            base.Stop();
            entity.gameObject.ClearTrails();
            animator.CrossFadeIfExist(animator.applyRootMotion ? "Move" : "Idle", 0.1f);
        }

        /// <summary>
        /// Stops each begin effect and starts each end effect, so the attack's end look plays after
        /// the node stops.
        /// </summary>
        private void StopShaderEffect()
        {
            if (shaderEffectBegin != null && shaderEffectBegin.Length > 0)
            {
                foreach (string effect in shaderEffectBegin)
                {
                    GameController.Service<FXService>().StopShaderEffect(entity.gameObject, effect, "Untagged");
                }
            }

            if (shaderEffectEnd != null && shaderEffectEnd.Length > 0)
            {
                foreach (string effect in shaderEffectEnd)
                {
                    GameController.Service<FXService>().StartShaderEffect(entity.gameObject, shaderEffectsBank, effect, "Untagged");
                }
            }
        }

        private void StartShaderEffect()
        {
            if (shaderEffectBegin != null && shaderEffectBegin.Length > 0)
            {
                foreach (string effect in shaderEffectBegin)
                {
                    GameController.Service<FXService>().StartShaderEffect(entity.gameObject, shaderEffectsBank, effect, "Untagged");
                }
            }
        }
    }
}
