/*
 * Behaviour node that plays a knock-back reaction to the intent stored under "intent" in the
 * parent's storage. On start, it turns the entity to face the impact point, which is the intent's
 * "epicenter" data or else the intent source's position. It then plays the configured bouncing
 * animation and adds the given damage effects. While running, it waits for the animator to enter
 * and then leave a state tagged "bouncing", then removes the effects and succeeds. The intent is
 * checked on every visit, and a missing one fails the node in any state.
 */
using System;
using SydaVio.BTrees;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.AI.Fight.bouncing
{
    public class AI_Bouncing : BTNode
    {
        private DamageEffectProcessor damageEffectProcessor;
        private bool isAnimationStarted;

        /// <summary>
        /// Horizontal unit vector pointing from the impact point toward this entity.
        /// </summary>
        private Vector3 dv;
        private IntentData intentData;
        private Animator animator;
        /// <summary>
        /// Impact point for the current bounce, taken on the READY visit only.
        /// </summary>
        private Vector3 position;
        private string[] effects;

        public AI_Bouncing(GameEntity entity, string[] effects)
            : base(entity, null)
        {
            damageEffectProcessor = entity.GetComponent<DamageEffectProcessor>();
            animator = entity.GetComponent<Animator>();
            this.effects = effects;
        }

        public override void Visit()
        {
            if (!parent.storage.Contains("intent"))
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }
            intentData = parent.storage["intent"] as IntentData;
            if (intentData == null)
            {
                status = BTStatus.NODE_FAILURE;
                return;
            }

            switch (status)
            {
                case BTStatus.NODE_READY:
                    // An "epicenter" entry takes precedence over the source's position and must
                    // hold a Vector3.
                    if (intentData.GetData("epicenter") == null)
                        position = intentData.GetSource().cachedTransform.position;
                    else
                        position = (Vector3) (intentData.GetData("epicenter"));

                    // Points away from the impact. Zeroing y before normalizing keeps it flat: an
                    // impact at (0,5,3) on an entity at (0,0,0) gives (0,0,-1).
                    dv = -(position - entity.cachedTransform.position);
                    dv.y = 0;
                    dv.Normalize();

                    isAnimationStarted = false;

                    // Faces back toward the impact, the opposite of the push direction.
                    entity.cachedTransform.rotation = Quaternion.LookRotation(-dv);

                    animator.CrossFadeIfExist(GetConfigString("bouncing_animation"), 0f);
                    if (effects != null && effects.Length > 0)
                    {
                        for (var i = 0; i < effects.Length; i++)
                        {
                            damageEffectProcessor.AddEffect(effects[i]);
                        }
                    }
                    status = BTStatus.NODE_RUNNING;
                    break;
                case BTStatus.NODE_RUNNING:
                    if (!isAnimationStarted)
                    {
                        // Waits until the crossfade actually reaches a state tagged "bouncing".
                        // Checking for the end before that could finish the node on the very next
                        // frame.
                        isAnimationStarted = animator.GetCurrentAnimatorStateInfo(0).IsTag("bouncing");
                    }
                    // Leaving the tagged state marks the end of the reaction. The added effects
                    // are removed here, once per bounce.
                    if (isAnimationStarted && !animator.GetCurrentAnimatorStateInfo(0).IsTag("bouncing"))
                    {
                        if (effects != null && effects.Length > 0)
                        {
                            for (var i = 0; i < effects.Length; i++)
                            {
                                damageEffectProcessor.RemoveEffect(effects[i]);
                            }
                        }

                        status = BTStatus.NODE_SUCCESS;
                    }
                    break;
            }
        }
    }
}
