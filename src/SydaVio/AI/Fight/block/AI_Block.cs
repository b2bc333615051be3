/*
 * Behaviour node that raises a block against an incoming intent stored under "intent" in the
 * parent's storage. Starting the block adds the configured damage effects, halts and faces the
 * intent's source, attaches a pooled shield effect and turns on any EnemyBlockComponent. While it
 * runs, the block ends with failure if health drops below the tracked baseline. It ends with
 * success when the random timeout runs out, and a repeated intent of the same type refreshes that
 * timeout. Stop undoes every side effect and writes "reloadTime" and "reloadTimeout" into the
 * parent's storage.
 */
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.Enemy;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.AI.Fight.block
{
    public class AI_Block : BTNode
    {
        private DamageEffectProcessor damageEffectProcessor;
        private IntentHandler intentHandler;
        private IntentData intentData;
        private Mover mover;
        /// <summary>
        /// Non-null only while a block is active. Stop uses it to tell whether there is anything to
        /// undo.
        /// </summary>
        private GameObject blockEffect;
        private HealthComponent healthComponent;
        private Animator animator;
        /// <summary>
        /// Lowest health seen since the block began. It is raised on heals so that only real damage
        /// is compared.
        /// </summary>
        private float oldHealthAmount;
        private string[] effects;
        /// <summary>
        /// Seconds left before the block ends on its own, drawn from [minTimeout, maxTimeout].
        /// </summary>
        private float timeout;
        private float minTimeout;
        private float maxTimeout;
        private float reload;

        public AI_Block(GameEntity entity, string[] effects, float minTimeout, float maxTimeout, float reload)
            : base(entity, null)
        {
            damageEffectProcessor = entity.GetComponent<DamageEffectProcessor>();
            intentHandler = entity.GetComponent<IntentHandler>();
            healthComponent = entity.GetComponent<HealthComponent>();
            mover = entity.GetComponent<Mover>();
            animator = entity.GetComponent<Animator>();
            this.effects = effects;
            this.maxTimeout = maxTimeout;
            this.minTimeout = minTimeout;
            this.reload = reload;
        }

        public override void Visit()
        {

            switch (status)
            {
                case BTStatus.NODE_READY:
                    // Without a usable intent, the node fails before any effect, mover change or
                    // pooled object is applied, so Stop has nothing to undo.
                    if (!parent.storage.ContainsKey("intent"))
                    {
                        status = BTStatus.NODE_FAILURE;
                        break;
                    }
                    intentData = parent.storage["intent"] as IntentData;
                    if (intentData == null)
                    {
                        status = BTStatus.NODE_FAILURE;
                        break;
                    }
                    
                    for (var i = 0; i < effects.Length; i++)
                    {
                        damageEffectProcessor.AddEffect(effects[i]);
                    }

                    timeout = GetRandomTimeout();
                    
                    mover.ResetMoveType();
                    mover.ResetSpeed();
                    mover.Stop();
                    mover.SetRotateTarget(intentData.GetSource().transform, 0);
                    // The shield effect is taken from the pool, parented to the entity and placed
                    // 2 units above its pivot so it follows the entity.
                    blockEffect = GameController.instance.pooler.Fetch("wood_shieldFx", true);
                    blockEffect.transform.parent = entity.transform;
                    blockEffect.transform.localPosition = new Vector3(0f, 2f, 0f);
                    blockEffect.SetActive(true);
                    oldHealthAmount = healthComponent.Amount;
                    status = BTStatus.NODE_RUNNING;

                    var enemyBlock = entity.GetComponent<EnemyBlockComponent>();

                    if (enemyBlock != null)
                    {
                        enemyBlock.SetBlock(true);
                        enemyBlock.SetEffects(effects);
                    }

                    break;
                case BTStatus.NODE_RUNNING:
                    {
                        // Healing moves the baseline up. With health 100, a heal to 110 sets the
                        // baseline to 110, and a later hit to 105 fails the block.
                        if (oldHealthAmount < healthComponent.Amount)
                        {
                            oldHealthAmount = healthComponent.Amount;
                        }
                        if (oldHealthAmount > healthComponent.Amount)
                        {
                            // Stop runs before the failure status so the effects, shield and
                            // reload data are cleared on this visit.
                            Stop();
                            status = BTStatus.NODE_FAILURE;
                        }
                        else
                        {
                            // While an intent of the same type is still aimed at this entity, the
                            // timeout is re-rolled, so the block can last as long as the threat
                            // persists.
                            if (intentHandler.HaveIntentForMe(new[] { intentData.GetIntentType() }))
                            {
                                timeout = GetRandomTimeout();
                            }
                            else
                            {
                                timeout -= Time.deltaTime;
                            }

                            // Strictly below zero, so a timeout of exactly 0 survives one more
                            // visit.
                            if (timeout < 0f)
                            {
                                Stop();
                                status = BTStatus.NODE_SUCCESS;
                            }
                        }
                        break;
                    }
            }
        }

        private float GetRandomTimeout()
        {
            return Random.Range(minTimeout, maxTimeout);
        }

        /// <summary>
        /// Guarded by blockEffect, so calling it again does nothing and the reload time is recorded
        /// once per block. The reload data is written before cleanup so the parent can time its
        /// next block.
        /// </summary>
        public override void Stop()
        {
            if (blockEffect != null)
            {
                parent.storage["reloadTime"] = GameController.instance.gameTime;
                parent.storage["reloadTimeout"] = reload;

                for (var i = 0; i < effects.Length; i++)
                {
                    damageEffectProcessor.RemoveEffect(effects[i]);
                }
                
                GameController.instance.pooler.Release(blockEffect);
                blockEffect = null;

                var enemyBlock = entity.GetComponent<EnemyBlockComponent>();

                if (enemyBlock != null)
                {
                    enemyBlock.SetBlock(false);
                    enemyBlock.SetEffects(null);
                }
            }
        }
    }
}
