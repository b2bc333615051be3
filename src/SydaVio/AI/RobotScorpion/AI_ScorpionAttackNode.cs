/*
 * A behaviour-tree attack node for a scorpion-type entity. It plays an animation against the
 * "target" held in the parent's storage. On the "punch" animation event it starts a coroutine that
 * spawns a pooled effect whose collider damages attackable entities it touches during a short
 * window. Visit fails whenever the target is missing or not attackable. It succeeds only after a
 * "punch"-tagged animator state has been entered and left and the coroutine has set isEnd. The
 * coroutine runs on GameController, so it continues after this node stops.
 */
using System.Collections;
using System.Collections.Generic;
using SydaVio.BTrees;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Camera;
using UnityEngine;
using SydaVio;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;

namespace SydaVio.AI.RobotScorpion
{
    public class AI_ScorpionAttackNode : BTNode
    {
        private WeaponManager weaponManager;
        private DamageProcessor damageProcessor;
        private Animator animator;
        /// <summary>
        /// Latched true once layer 0 is seen in a "punch"-tagged state during the current attack.
        /// </summary>
        bool isAnimationStarted;
        /// <summary>
        /// Objects already hit by the current attack, so each one is damaged at most once; it is
        /// recreated at each attack start.
        /// </summary>
        List<GameObject> damaged;
        /// <summary>
        /// Set by the coroutine once the effect is spawned; success waits on it.
        /// </summary>
        bool isEnd;
        
        /// <summary>
        /// While true, the entity keeps rotating toward the target on every visit; the punch event
        /// clears it.
        /// </summary>
        bool lookBeforePunch;
        
        public AI_ScorpionAttackNode(GameEntity entity) : base(entity, null)
        {
            weaponManager = entity.GetComponent<WeaponManager>();
            animator = entity.GetComponent<Animator>();
            damageProcessor = entity.GetComponent<DamageProcessor>();            
        }

        public override void Visit()
        {
            // These checks run on every visit, so a target that is lost or stops being attackable
            // mid-attack fails the node.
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
            
            if (!InteractionHelper.IsAttackable(target))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }
            
            
            switch (status)
            {
                case BTStatus.NODE_READY:
                    // lookBeforeAttack rotates toward the target once at the start, and
                    // lookBeforePunch keeps rotating until the punch; both default to false.
                    if (weaponManager.GetCurrent().config.GetBool("lookBeforeAttack", false))
                        entity.SetRotateTarget(target.transform);
                    
                    lookBeforePunch = weaponManager.GetCurrent().config.GetBool("lookBeforePunch", false);
                    
                    isAnimationStarted = false;
                    
                    isEnd = false;
                    
                    // A fade time of 0 switches to the attack animation at once.
                    animator.CrossFadeIfExist(GetConfigString("animationName"), 0f);
                    
                    status = BTStatus.NODE_RUNNING;
                        
                    damaged = new List<GameObject>();
                    break;
                case BTStatus.NODE_RUNNING:

                    if (lookBeforePunch)
                        entity.SetRotateTarget(target.transform);
                    
                    if (!isAnimationStarted)
                    {
                        // The animator may not enter the punch state on the same frame as the
                        // crossfade, so this is polled until it turns true.
                        isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("punch");
                    }

                    // All three conditions must hold. If the punch event never fires, isEnd stays
                    // false and the node keeps running.
                    if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch") && isEnd)
                    {
                        status = BTStatus.NODE_SUCCESS;
                    }
                    
                    break;
            }
        }

        public override void Stop()
        {
            base.Stop();
            
            // Returns to "Move" when the animator uses root motion and to "Idle" otherwise.
            animator.CrossFadeIfExist(animator.applyRootMotion ? "Move" : "Idle", 0.1f);		
        }

        public override void OnEvent(object evdata)
        {
            string evtName = (string)evdata;

            if (evtName == "punch")
            {
                // Stops rotation at the moment of impact and starts the effect on GameController.
                lookBeforePunch = false;
                GameController.instance.StartCoroutine(Start());
            }
            
            base.OnEvent(evdata);
        }

        public override bool CanInterrupt()
        {
            // Reads the "canInterapt" config key exactly as spelled here.
            return GetConfigBool("canInterapt");
        }
        
        /// <summary>
        /// Effect timeline: spawn and play at once, wait 0.7 s, accept collisions for 0.3 s, stop
        /// the particles, then after another 5 s remove the collider and return the object to the
        /// pool.
        /// </summary>
        IEnumerator Start()
        {
            GameObject fxGameobject = GameController.instance.pooler.Fetch(GetConfigString("prefabName"));

            // Parenting to the bone first makes the configured offset and angles relative to that
            // bone.
            fxGameobject.transform.parent = entity.cachedTransform.AdvancedFind(GetConfigString("bone"));
            fxGameobject.transform.localPosition =
                new Vector3(GetConfigFloat("x"), GetConfigFloat("y"), GetConfigFloat("z"));
            fxGameobject.transform.localRotation = Quaternion.Euler(GetConfigFloat("angle1"), GetConfigFloat("angle2"),
                GetConfigFloat("angle3"));

            // Setting Transform.parent keeps the world pose, so the effect stays where it spawned
            // instead of following the bone.
            fxGameobject.transform.parent = CameraEntity.current.cachedTransform.parent;

            SpellCollider spellCollider = fxGameobject.AddComponent<SpellCollider>();

            ParticleSystem[] particleSystems = fxGameobject.GetComponentsInChildren<ParticleSystem>();
            for (var i = 0; i < particleSystems.Length; i++)
            {

                // Clearing and re-simulating restarts each particle system, so a pooled object
                // does not show particles left from its last use.
                particleSystems[i].Clear(true);
                particleSystems[i].Simulate(0.0001f, true, true);
                particleSystems[i].Play(true);
            }

            isEnd = true;
            
            yield return new WaitForSeconds(0.7f);

            // Assigning the callback starts the damage window; it is cleared again after 0.3 s.
            spellCollider.collisionTriggerStay = Collision;
            
            yield return new WaitForSeconds(0.3f);

            for (var i = 0; i < particleSystems.Length; i++)
            {
                particleSystems[i].Stop(true);
            }

            spellCollider.collisionTriggerStay = null;

            yield return new WaitForSeconds(5f);

            // The SpellCollider added for this attack is destroyed before release, so pooled
            // objects do not collect one per use.
            Object.Destroy(spellCollider);

            GameController.instance.pooler.Release(fxGameobject);
        }

        /// <summary>
        /// Ignores objects already hit, non-entities and this entity, matched by GUID. Entities on
        /// the "Small" layer get OnFragile even when they are not attackable, and since they are
        /// not added to the list, they can get it again on later contacts. Attackable entities are
        /// damaged once with the current weapon's damage block.
        /// </summary>
        void Collision(GameObject gameObject)
        {
            if (damaged.Contains(gameObject))
                return;
		
            var gameEntity = gameObject.GetGameEntity();

            if (gameEntity == null || gameEntity.GUID == entity.GUID)
                return;
            
            if (gameEntity.gameObject.layer == LayerMask.NameToLayer("Small"))
            {
                gameEntity.SendMessage("OnFragile", null, SendMessageOptions.DontRequireReceiver);
            }
            
            if (InteractionHelper.IsAttackable(gameEntity))
            {
                damaged.Add(gameObject);

                damageProcessor.SendDamage(gameEntity, weaponManager.GetCurrent().GetDamageBlock(), null);
            }
        }
    }
}
