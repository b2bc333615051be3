/*
 * Restores the boss to its starting condition in a single visit. It refills health, reloads the
 * configured ram count, clears weaponFired, resets and shows the sword tip, and stops the fire
 * loop and fire begin particles. RequestInterrupt asks for this only when the boss has no target
 * and something actually differs from the start.
 */
using UnityEngine;
using SydaVio.BTrees;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;

namespace SydaVio.Main.AI.Custom.GnarkBoss
{
    public class AI_GnarkBossResetParameters : BTNode
    {

        private GnarkBossEntity gnarkBossEntity;
        public AI_GnarkBossResetParameters(GameEntity entity)
            : base(entity)
        {
            gnarkBossEntity = entity as GnarkBossEntity;

        }

        public override void Visit()
        {
            gnarkBossEntity.healthComponent.Increase(gnarkBossEntity.healthComponent.MaxAmount);

            gnarkBossEntity.ramCount = gnarkBossEntity.config.GetInt("ramCount", 0);
            gnarkBossEntity.weaponFired = false;

            var swordTip = entity.transform.AdvancedFind("Object027");
            if (swordTip != null)
            {
                var rends = swordTip.GetComponent<Renderer>();
                if (rends != null)
                {
                    // Renderer.material gives this renderer its own material instance, so setting
                    // _BlendValue to 0 affects only this boss.
                    rends.material.SetFloat("_BlendValue", 0);
                }
                swordTip.gameObject.SetActive(true);
            }

            var fireLoopTransform = entity.cachedTransform.AdvancedFind(entity.config.GetString("fireLoopTransform", ""));
            if (fireLoopTransform != null)
            {
                var fireLoopParticles = fireLoopTransform.GetComponent<ParticleSystem>();
                if (fireLoopParticles != null)
                {
                    fireLoopParticles.Stop();
                }
            }

            var fireBeginTransform = entity.cachedTransform.AdvancedFind(entity.config.GetString("fireBeginTransform", ""));
            if (fireBeginTransform != null)
            {
                var fireBeginParticles = fireBeginTransform.GetComponent<ParticleSystem>();
                if (fireBeginParticles != null)
                {
                    fireBeginParticles.Stop();
                }
            }

            // Succeeds on the same visit, so this node never stays running.
            status = BTStatus.NODE_SUCCESS;
        }

        public override bool RequestInterrupt()
        {
            // Example: config ramCount 3, current ramCount 1 and no target gives true. With a
            // target present, or with ramCount 3 and full health, it gives false.
            return gnarkBossEntity != null && !gnarkBossEntity.IsHaveTarget() && (gnarkBossEntity.ramCount < gnarkBossEntity.config.GetInt("ramCount", 0) || gnarkBossEntity.healthComponent.Amount < gnarkBossEntity.healthComponent.MaxAmount);
        }
    }
}
