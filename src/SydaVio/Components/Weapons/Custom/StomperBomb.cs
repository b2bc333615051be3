/*
 * A timed area bomb. Shoot places it at a point and starts a prepare phase with a glow effect.
 * When that phase ends, OnUpdate plays an explosion effect and waits out a short attack phase. It
 * then sends the weapon's first damage block to each entity within bombRadius of the shot point
 * and destroys itself. Shoot has to run before the first update, because the prepare stage is the
 * enum default and its expiry reads sourceWeapon.
 */
using SydaVio.Entities;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Components.Weapons.Custom;
using SydaVio.DamageSystem.Components;
using UnityEngine;

namespace SydaVio.Components.Weapons.Custom 
{
	public class StomperBomb : GameEntity
	{
        private enum eStage 
        {
            STAGE_PREPARE,
            STAGE_ATTACK
        }

        private eStage currentStage;
        private float stageTimeout = 0;
        GameEntity sourceEntity;
        Weapon sourceWeapon;
        Vector3 sourcePosition;

        public override void Awake()
        {
            base.Awake();

            SetAlwaysVisible(true);
        }

        public void Shoot(GameEntity sourceEntity, Weapon weapon, Vector3 position)
        {
            this.sourceEntity = sourceEntity;
            this.sourceWeapon = weapon;
            this.sourcePosition = position;

            transform.position = position;
            this.currentStage = eStage.STAGE_PREPARE;            
            stageTimeout = weapon.config.GetFloat("bombPrepareTimeout", 2f);
            gameObject.AttachFX("FX_PointGlowBlue", Vector3.zero, stageTimeout);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            stageTimeout -= Time.deltaTime;
            // With the defaults the bomb explodes 2 seconds after Shoot and deals damage about 0.1
            // seconds later. A bombAttackTimeout of 0 still waits one more frame, because 0 is not
            // below 0.
            if (stageTimeout < 0 && this.currentStage == eStage.STAGE_PREPARE)
            {
                this.currentStage = eStage.STAGE_ATTACK;
                gameObject.PlayFX("FX_PointExplosionBlue", transform.position);
                stageTimeout = sourceWeapon.config.GetFloat("bombAttackTimeout", 0.1f);
            }

            if (stageTimeout < 0 && this.currentStage == eStage.STAGE_ATTACK)
            {
                var entities = RaycastHelper.GetEntitiesInRadius(sourcePosition, sourceWeapon.config.GetFloat("bombRadius", 5f));
                foreach (var entity in entities)
                {
                    // Skips every entity whose name equals the source's, not just the source
                    // itself.
                    if (sourceEntity.name != entity.name)
                    {
                        var block = sourceWeapon.GetDamageBlock(0);
                        block.GetDamage(0).AddOption("epicenter", sourcePosition.GetString());
                        sourceEntity.GetComponent<DamageProcessor>().SendDamage(entity, block);
                    }
                }
                Destroy(gameObject);
            }
        }
    }
}
